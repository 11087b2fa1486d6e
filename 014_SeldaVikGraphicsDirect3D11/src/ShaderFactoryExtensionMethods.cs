/*
 * Fills or precompiles shader collections by reflection. Every instance field, public or not, that
 * carries a ShaderDescriptorAttribute becomes one shader descriptor. For an array field there is
 * one descriptor per macro combination from ShaderPermutationGenerator. InjectShaders writes the
 * created shaders into the fields. BuildShaderByteCodes only compiles the byte code and counts the
 * descriptors it handled.
 */
using SeldaVik.Core.Graphics;
using SharpDX.Direct3D;
using System;
using System.Linq;
using System.Reflection;

namespace SeldaVik.Graphics.Direct3D11 {
  public static class ShaderFactoryExtensionMethods {
    /// <summary>
    /// The field's own macro attributes come first, followed by the macros passed in for the
    /// current permutation.
    /// </summary>
    private static object CreateShader(Direct3D11GraphicsDevice graphicsDevice, FieldInfo fieldInfo, params ShaderMacro[] defaultMacros) {
      var fieldShaderDescriptor = fieldInfo.GetCustomAttribute<ShaderDescriptorAttribute>();

      var macros = fieldInfo
        .GetCustomAttributes<ShaderMacroAttribute>()
        .Select(sa => sa.Macro)
        .Concat(defaultMacros)
        .ToArray();


      Type fieldType = fieldInfo.FieldType;

      // For an array field such as PixelShaderResource[], the element type decides which kind of
      // shader each element becomes.
      if (fieldType.IsArray) { //We deal with arrays, so we change the instance type to the actual element's type
        fieldType = fieldType.GetElementType();
      }

      var descriptor = new ShaderDescriptor(fieldShaderDescriptor.Path, fieldShaderDescriptor.ByteCodeType, fieldShaderDescriptor.EntryPoint, macros);

      // This wrapper needs the vertex shader together with a geometry binding context created from
      // the shader's byte code signature, so it goes through the signature-returning path.
      if (fieldType == typeof(VertexShaderWithBindingContext)) {

        var vertexShader = graphicsDevice.ShaderFactory.GetVertexShaderWithSignature(descriptor, out var vertexShaderSignature);

        var geometryBindingContext = graphicsDevice.CreateGeometryBindingContext(vertexShaderSignature.Data);

        return new VertexShaderWithBindingContext() {
          VertexShader = vertexShader,
          BindingContext = geometryBindingContext
        };
      }

      // Any of the six plain wrapper types is created by GetShaderResource, which picks the shader
      // kind from the descriptor's byte code type, not from the field type.
      if (fieldType == typeof(VertexShaderResource) || fieldType == typeof(PixelShaderResource)
        || fieldType == typeof(HullShaderResource) || fieldType == typeof(DomainShaderResource)
        || fieldType == typeof(GeometryShaderResource) || fieldType == typeof(ComputeShaderResource)) {

        return graphicsDevice.ShaderFactory.GetShaderResource(descriptor);
      }

      // Thrown for a descriptor-marked field whose element type is none of the supported wrappers.
      throw new InvalidOperationException("Invalid Shader type");
    }

    private static void CreateShaderBytecode(Direct3D11GraphicsDevice graphicsDevice, FieldInfo fieldInfo, params ShaderMacro[] defaultMacros) {
      var fieldShaderDescriptor = fieldInfo.GetCustomAttribute<ShaderDescriptorAttribute>();

      var macros = fieldInfo
        .GetCustomAttributes<ShaderMacroAttribute>()
        .Select(sa => sa.Macro)
        .Concat(defaultMacros)
        .ToArray();


      Type fieldType = fieldInfo.FieldType;

      if (fieldType.IsArray) { //We deal with arrays, so we change the instance type to the actual element's type
        fieldType = fieldType.GetElementType();
      }

      var descriptor = new ShaderDescriptor(fieldShaderDescriptor.Path, fieldShaderDescriptor.ByteCodeType, fieldShaderDescriptor.EntryPoint, macros);

      //Precompile byte code
      graphicsDevice.ShaderFactory.BuildByteCode(descriptor);
    }

    /// <summary>
    /// Precompiles all shader byte code from a ShaderCollection
    /// </summary>
    /// <param name="graphicsDevice"></param>
    /// <param name="shaderCollectionType"></param>
    public static int BuildShaderByteCodes(this Direct3D11GraphicsDevice graphicsDevice, Type shaderCollectionType) {

      // Fields are taken from the type alone, so no instance of the collection is needed just to
      // precompile.
      FieldInfo[] fieldInfos = shaderCollectionType.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

      int shadersCreated = 0;

      for (int index = 0; index < fieldInfos.Length; index++) {
        FieldInfo fieldInfo = fieldInfos[index];

        var fieldShaderDescriptor = fieldInfo.GetCustomAttribute<ShaderDescriptorAttribute>();

        if (fieldShaderDescriptor != null) {
          if (fieldInfo.FieldType.IsArray) {
            var macroCombinations = ShaderPermutationGenerator.Generate(fieldInfo.GetCustomAttributes().ToArray());

            for (int i = 0; i < macroCombinations.Count; i++) {
              var combination = macroCombinations[i];

              CreateShaderBytecode(graphicsDevice, fieldInfo, combination);

            }

            // Example: a field array with one bool macro and a three-value enum range adds 2 × 3 =
            // 6 to the count.
            shadersCreated += macroCombinations.Count;
          }
          else {
            CreateShaderBytecode(graphicsDevice, fieldInfo);
            shadersCreated++;
          }
        }
      }

      return shadersCreated;
    }


    /// <summary>
    /// Injects shaders into a ShaderCollection. This method should not be called manually. Use ShaderCollectionFactory.CreateShaderCollection instead
    /// </summary>
    /// <param name="graphicsDevice"></param>
    /// <param name="shaderHolder"></param>
    internal static void InjectShaders(this Direct3D11GraphicsDevice graphicsDevice, object shaderHolder) {
      FieldInfo[] fieldInfos = shaderHolder.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

      for (int index = 0; index < fieldInfos.Length; index++) {
        FieldInfo fieldInfo = fieldInfos[index];

        var fieldShaderDescriptor = fieldInfo.GetCustomAttribute<ShaderDescriptorAttribute>();

        if (fieldShaderDescriptor != null) {


          // Any field that already holds a value stops injection, so the same instance cannot be
          // filled twice. Fields handled before this one keep their new shaders.
          if (fieldInfo.GetValue(shaderHolder) != null) {
            throw new System.Exception("Shader was already created");
          }

          if (fieldInfo.FieldType.IsArray) {
            var macroCombinations = ShaderPermutationGenerator.Generate(fieldInfo.GetCustomAttributes().ToArray());

            // Element i of the array holds the shader for combination i, in the order Generate
            // produced them.
            var arr = Array.CreateInstance(fieldInfo.FieldType.GetElementType(), macroCombinations.Count);

            for (int i = 0; i < macroCombinations.Count; i++) {
              var combination = macroCombinations[i];

              var newShader = CreateShader(graphicsDevice, fieldInfo, combination);

              arr.SetValue(newShader, i);

            }
            fieldInfo.SetValue(shaderHolder, arr);

          }
          else {
            // A non-array field gets exactly one shader built only from its own macro attributes.
            fieldInfo.SetValue(shaderHolder, CreateShader(graphicsDevice, fieldInfo));
          }
        }
      }
    }
  }
}
