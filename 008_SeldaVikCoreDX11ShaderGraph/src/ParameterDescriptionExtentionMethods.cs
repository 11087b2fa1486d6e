/*
 * Fluent helpers that take a ParameterDescription struct by value, set a few fields and return the
 * changed copy. Because the struct is copied, the argument is left as it was and only the return
 * value holds the change. Layouts chain them as WithDefaults, then AsInput or AsOutput, then one
 * type setter, then WithName. Each type setter overwrites Type, Class, Columns and Rows, so the
 * last one called wins. TestEquality and GetParameterType only read a descriptor and change
 * nothing.
 */
using SharpDX;
using SharpDX.D3DCompiler;
using SharpDX.Direct3D;
using System;
namespace SeldaVik.Core.DX11.ShaderGraph
{
    /// <summary>
    /// This class provides default methods to create ParameterDescription from code
    /// </summary>
    public static class ParameterDescriptionExtentionMethods
    {
        /// <summary>
        /// Set All to zero and interpolation mode to undefined
        /// </summary>
        public static ParameterDescription WithDefaults(this ParameterDescription p)
        {
            // Flags, Name, SemanticName, Type, Class, Columns and Rows are left untouched, so the
            // later steps of the chain must set them.
            p.FirstInComponent = 0;
            p.FirstInRegister = 0;
            p.FirstOutComponent = 0;
            p.FirstOutRegister = 0;
            
            p.InterpolationMode = InterpolationMode.Undefined;
            return p;
        }

        /// <summary>
        /// Set as input
        /// </summary>
        public static ParameterDescription AsInput(this ParameterDescription p, int slot = 0)
        {
            // Flags is replaced, not combined, so calling AsOutput after AsInput leaves only Out.
            // FirstOutRegister is not changed here.
            p.FirstInRegister = slot;
            p.Flags = ParameterFlags.In;
            return p;
        }

        /// <summary>
        /// Set as output
        /// </summary>
        public static ParameterDescription AsOutput(this ParameterDescription p, int slot = 0)
        {
            // Writes the slot to FirstInRegister, the same field AsInput uses, and leaves
            // FirstOutRegister unchanged.
            p.FirstInRegister = slot;
            p.Flags = ParameterFlags.Out;
            return p;
        }

        /// <summary>
        /// Sets as a vector4
        /// </summary>
        public static ParameterDescription AsVector4(this ParameterDescription p)
        {
            // Float, Vector and 4 by 1 make GetParameterType return Vector4.
            p.Type = ShaderVariableType.Float;
            p.Class = ShaderVariableClass.Vector;
            p.Columns = 4;
            p.Rows = 1;
            return p;
        }

        /// <summary>
        /// Sets as a matrix (4x4)
        /// </summary>
        public static ParameterDescription AsMatrix(this ParameterDescription p)
        {
            // A float 4 by 4 with the MatrixColumns class is the only matrix shape
            // GetParameterType accepts, and it maps to Matrix.
            p.Type = ShaderVariableType.Float;
            p.Class = ShaderVariableClass.MatrixColumns;
            p.Columns = 4;
            p.Rows = 4;
            return p;
        }

        /// <summary>
        /// Sets as a vector3
        /// </summary>
        public static ParameterDescription AsVector3(this ParameterDescription p)
        {
            // Float, Vector and 3 columns map to Vector3 in GetParameterType.
            p.Type = ShaderVariableType.Float;
            p.Class = ShaderVariableClass.Vector;
            p.Columns = 3;
            p.Rows = 1;
            return p;
        }

        /// <summary>
        /// Sets as a vector2
        /// </summary>
        public static ParameterDescription AsVector2(this ParameterDescription p)
        {
            // Float, Vector and 2 columns map to Vector2 in GetParameterType.
            p.Type = ShaderVariableType.Float;
            p.Class = ShaderVariableClass.Vector;
            p.Columns = 2;
            p.Rows = 1;
            return p;
        }

        /// <summary>
        /// Sets as a float
        /// </summary>
        public static ParameterDescription AsFloat(this ParameterDescription p)
        {
            // Scalar Float maps to float. Columns and Rows are set for TestEquality, but
            // GetParameterType ignores them for scalars.
            p.Type = ShaderVariableType.Float;
            p.Class = ShaderVariableClass.Scalar;
            p.Columns = 1;
            p.Rows = 1;
            return p;
        }

        /// <summary>
        /// Sets as an int
        /// </summary>
        public static ParameterDescription AsInt(this ParameterDescription p)
        {
            // Scalar Int maps to int in GetParameterType.
            p.Type = ShaderVariableType.Int;
            p.Class = ShaderVariableClass.Scalar;
            p.Columns = 1;
            p.Rows = 1;
            return p;
        }

        /// <summary>
        /// Sets as an unsigned int
        /// </summary>
        public static ParameterDescription AsUnsignedInt(this ParameterDescription p)
        {
            // Scalar UInt maps to uint. VertexShaderVertexIDInputFactory uses this for
            // SV_VERTEXID.
            p.Type = ShaderVariableType.UInt;
            p.Class = ShaderVariableClass.Scalar;
            p.Columns = 1;
            p.Rows = 1;
            return p;
        }

        /// <summary>
        /// Sets the name and semantic of this parameter
        /// </summary>
        public static ParameterDescription WithName(this ParameterDescription p, string name, string semantic)
        {
            // Neither value is checked. A null name is stored as given, and passing that
            // descriptor to ShaderInputValue.FromDescription or ShaderOutputValue.FromDescription
            // throws ArgumentNullException from their constructors.
            p.Name = name;
            p.SemanticName = semantic;
            return p;
        }

        /// <summary>
        /// Tests the equality
        /// </summary>
        public static bool TestEquality(this ParameterDescription p, ParameterDescription other)
        {
            // Compares the twelve fields the helpers set, one by one. Strings are compared by
            // value with ==. Two descriptors built by the same chain are equal, but a different
            // slot in AsInput is enough to make them unequal through FirstInRegister.
            return  p.Class == other.Class &&
                    p.Columns == other.Columns &&
                    p.FirstInComponent == other.FirstInComponent &&
                    p.FirstInRegister == other.FirstInRegister &&
                    p.FirstOutComponent == other.FirstOutComponent &&
                    p.FirstOutRegister == other.FirstOutRegister &&
                    p.Flags == other.Flags &&
                    p.InterpolationMode == other.InterpolationMode &&
                    p.Name == other.Name &&
                    p.Rows == other.Rows &&
                    p.SemanticName == other.SemanticName &&
                    p.Type == other.Type;
        }

        /// <summary>
        /// Gets the parameter type
        /// </summary>
        public static Type GetParameterType(this ParameterDescription pDesc)
        {
            // Chooses the branch by Class first, then checks Type and shape. For example,
            // AsVector3 gives Class Vector, Float and 3 columns, which returns Vector3.
            if (pDesc.Class == ShaderVariableClass.Scalar)
            {
                // For scalars, Columns and Rows are ignored, so only Type decides the result.
                switch (pDesc.Type)
                {
                    case ShaderVariableType.Bool:
                        return typeof(bool);
                    case ShaderVariableType.Float:
                        return typeof(float);
                    case ShaderVariableType.Int:
                        return typeof(int);
                    case ShaderVariableType.UInt:
                        return typeof(uint);
                    case ShaderVariableType.Void:
                        return typeof(void);
                }
                // Reached by any scalar Type not in the switch above.
                throw new NotSupportedException("Invalid Scalar Type");
            }
            else if (pDesc.Class == ShaderVariableClass.Vector)
            {
                // Only float vectors are mapped. Rows is not checked here, and int or uint vectors
                // reach the throw below.
                if (pDesc.Type == ShaderVariableType.Float)
                {
                    if (pDesc.Columns == 2) return typeof(Vector2);
                    if (pDesc.Columns == 3) return typeof(Vector3);
                    if (pDesc.Columns == 4) return typeof(Vector4);
                }
                throw new NotSupportedException("Unsupported Vector Type");
            }
            else if (pDesc.Class == ShaderVariableClass.MatrixColumns)
            {
                // Rows and Columns must both be 4 and Type must be Float. Any other shape with the
                // MatrixColumns class throws.
                if (pDesc.Type == ShaderVariableType.Float &&
                    pDesc.Rows == 4 &&
                    pDesc.Columns == 4)
                    return typeof(Matrix);
                throw new NotSupportedException("Unsupported Matrix Type");
            }

            // Reached by any Class other than Scalar, Vector and MatrixColumns, including
            // MatrixRows.
            throw new NotSupportedException("Unsupported Type");
        }

    }
}
