/*
 * Latest-takes-precedence selector: returns whichever of two strings changed since the previous
 * call, and keeps the last pick while neither changes.
 */
using SeldaVik.Runtime.Attributes;
using SeldaVik.Core.Collections;

namespace SeldaVik.Library.Animation
{
    [StatefulAttribute]
    public class StringAnimations
    {
        [Metadata("flt.library.base.animation.string.ltp", "LTP", "Animation", SubCategory = "String", Author = "Seldavik")]
        [Slicewise(false)]
        [Operator(false)]
        public string LTP(string input1, string input2)
        {
            if(input1 != oldFirst)
                current = input1;
            // Input2 is checked second, so if both inputs change on the same call it wins.
            if(input2 != oldSecond)
                current = input2;
            oldFirst = input1;
            oldSecond = input2;
            return current;
        }

        private string oldFirst = null;
        private string oldSecond = null;

        private string current = null;
    }
}
