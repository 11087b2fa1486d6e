/*
 * Packs a float's exact bit pattern into the X field of an Int3 and reads it back again, so the
 * value can be carried in integer data.
 */
using SeldaVik.Runtime.Attributes;
using SharpDX;
using System.ComponentModel.Composition;

namespace SeldaVik.Library.Maths
{
   [FunctionLibrary("Angles")]
   public static class TagOpacity
   {
      [Metadata("flt.library.base.tagopacity.totag", "OpacityToTag", "Value", Author = "Seldavik")]
      [Operator(false)]
      [Slicewise(false)]
      public static unsafe Int3 ToTag(float input)
      {
         return new Int3
         {
            X = *((int*)&input),
         };
      }
      [Metadata("flt.library.base.tagopacity.fromtag", "OpacityFromTag", "Value", Author = "Seldavik")]
      [Operator(false)]
      [Slicewise(false)]
      public static unsafe float FromTag(Int3 input)
      {
         // Reads only the first four bytes, which are the X component. Y and Z are ignored; ToTag
         // leaves them at zero.
         Int3* intPtr = &input;
         return *((float*)intPtr);
      }
   }
}
