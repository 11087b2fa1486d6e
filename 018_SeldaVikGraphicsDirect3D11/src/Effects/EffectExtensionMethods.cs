/*
 * Extension methods that read a pass's or a variable's annotation by name and convert it to a
 * typed value in one call. Each method looks up the annotation with TryGetAnnotationByName, then
 * calls the matching TryGet conversion on it. Only when both steps succeed is the ref argument
 * overwritten and true returned. When the name is missing or the type does not match, the caller's
 * value is left unchanged, so the ref argument can carry a default in.
 */
namespace SeldaVik.Graphics.Direct3D11.Effects {
    using SharpDX;

    /// <summary>
    /// FX Annotation Extension.
    /// </summary>
    public static class EffectExtensionMethods {

        /// <summary>
        /// Example: with result preset to false and no annotation of that name, the method returns
        /// false and result stays false.
        /// </summary>
        public static bool TryGetBoolAnnotationByName(this EffectPass effectPass, string name, ref bool result) {
            if (effectPass.TryGetAnnotationByName(name, out var annotation) && annotation.TryGetBool(out var value)) {
                result = value;
                return true;
            }
            return false;
        }
        public static bool TryGetIntAnnotationByName(this EffectPass effectPass, string name, ref int result) {
            if (effectPass.TryGetAnnotationByName(name, out var annotation) && annotation.TryGetInt(out var value)) {
                result = value;
                return true;
            }
            return false;
        }
        public static bool TryGetStringAnnotationByName(this EffectPass effectVariable, string name, ref string result) {
            if (effectVariable.TryGetAnnotationByName(name, out var annotation) && annotation.TryGetString(out var value)) {
                result = value;
                return true;
            }
            return false;
        }
        /// <summary>
        /// The Vector2 and Vector3 forms read a four-component vector underneath and keep only the
        /// leading components.
        /// </summary>
        public static bool TryGetVector2AnnotationByName(this EffectPass effectVariable, string name, ref Vector2 result) {
            if (effectVariable.TryGetAnnotationByName(name, out var annotation) && annotation.TryGetVector2(out var value)) {
                result = value;
                return true;
            }
            return false;
        }
        public static bool TryGetVector3AnnotationByName(this EffectPass effectVariable, string name, ref Vector3 result) {
            if (effectVariable.TryGetAnnotationByName(name, out var annotation) && annotation.TryGetVector3(out var value)) {
                result = value;
                return true;
            }
            return false;
        }



        /// <summary>
        /// The EffectVariable overloads mirror the pass ones but search the variable's own
        /// annotation list; no vector overloads exist for variables here.
        /// </summary>
        public static bool TryGetBoolAnnotationByName(this EffectVariable effectVariable, string name, ref bool result) {
            if (effectVariable.TryGetAnnotationByName(name, out var annotation) && annotation.TryGetBool(out var value)) {
                result = value;
                return true;
            }
            return false;
        }
        public static bool TryGetIntAnnotationByName(this EffectVariable effectVariable, string name, ref int result) {
            if (effectVariable.TryGetAnnotationByName(name, out var annotation) && annotation.TryGetInt(out var value)) {
                result = value;
                return true;
            }
            return false;
        }
        public static bool TryGetStringAnnotationByName(this EffectVariable effectVariable, string name, ref string result) {
            if (effectVariable.TryGetAnnotationByName(name, out var annotation) && annotation.TryGetString(out var value)) {
                result = value;
                return true;
            }
            return false;
        }
    }
}
