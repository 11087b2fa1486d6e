/*
 * Expands a field's macro attributes into every combination of macro values, for compiling one
 * shader per variant. Plain ShaderMacroAttribute macros form a base list shared by every
 * combination. Each bool, enum range or string range attribute then multiplies the count by its
 * number of choices, because Traverse walks them depth-first and pushes a longer macro array for
 * each choice.
 */
using SeldaVik.Core.Graphics;
using SharpDX.Direct3D;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SeldaVik.Graphics.Direct3D11 {
  /// <summary>
  /// Generates macro combinations, that can be later used when compiling shaders
  /// </summary>
  public static class ShaderPermutationGenerator {
    public static IReadOnlyList<ShaderMacro[]> Generate(params Attribute[] attributes) {

      var defaultMacros = attributes
         .Where(a => a is ShaderMacroAttribute)
         .Select(sa => ((ShaderMacroAttribute)sa).Macro);

      var result = new List<ShaderMacro[]>();

      var currentStack = new Stack<ShaderMacro[]>();

      // The stack bottom holds the fixed macros. Each deeper level is a new array with one more
      // macro, so popping cleanly restores the parent list.
      currentStack.Push(defaultMacros.ToArray());

      // With no attributes at all, no combination is returned, not even an empty one.
      if (attributes.Length == 0) {
        return result;
      }

      var validAttributes = new List<Attribute>();
      for (int i = 0; i < attributes.Length; i++) {

        // Only these three kinds vary. If none is present, Traverse starts at index 0 equal to the
        // count and yields exactly one combination, holding just the fixed macros.
        if (attributes[i] is ShaderBoolMacro || attributes[i] is ShaderEnumMacroRange || attributes[i] is ShaderStringRange) {
          validAttributes.Add(attributes[i]);
        }
      }

      Traverse(validAttributes, currentStack, result, 0);

      return result;
    }

    static void AppendToStack(Stack<ShaderMacro[]> currentStack, ShaderMacro newMacro) {
      var newStack = currentStack.Peek().Concat(new[] { newMacro }).ToArray();

      currentStack.Push(newStack);
    }

    static void Traverse(IReadOnlyList<Attribute> attributes, Stack<ShaderMacro[]> currentStack, List<ShaderMacro[]> result, int index) {
      // Every attribute has picked a value, so the array on top is one finished combination.
      if (index == attributes.Count) {

        result.Add(currentStack.Peek());
        return;
      }

      if (attributes[index] is ShaderBoolMacro) {
        var a = (ShaderBoolMacro)attributes[index];

        // Define mode yields two variants: one where the macro is absent, by pushing the parent
        // array unchanged, and one where it is defined with an empty value. The other mode always
        // defines the macro, once as "0" and once as "1".
        if (a.ApplyMode == ShaderBoolMacro.Mode.Define) {
          currentStack.Push(currentStack.Peek());
          Traverse(attributes, currentStack, result, index + 1);
          currentStack.Pop();

          var newMacro = new ShaderMacro(a.Name, "");

          AppendToStack(currentStack, newMacro);
          Traverse(attributes, currentStack, result, index + 1);
          currentStack.Pop();
        }
        else {
          var falseMacro = new ShaderMacro(a.Name, "0");

          AppendToStack(currentStack, falseMacro);
          Traverse(attributes, currentStack, result, index + 1);
          currentStack.Pop();

          var trueMacro = new ShaderMacro(a.Name, "1");

          AppendToStack(currentStack, trueMacro);
          Traverse(attributes, currentStack, result, index + 1);
          currentStack.Pop();
        }
      }

      if (attributes[index] is ShaderEnumMacroRange) {
        var esr = (ShaderEnumMacroRange)attributes[index];

        var t = esr.enumType;

        if (!t.IsEnum) {
          throw new ArgumentException("Type is not an enum");
        }

        var array = Enum.GetValues(t);

        for (int i = 0; i < array.Length; i++) {
          // Each enum member becomes its integer value. For example, members 0, 1 and 2 give three
          // branches with the values 0, 1 and 2.
          var enumMacro = new ShaderMacro(esr.Name, Convert.ToInt32(Enum.GetValues(t).GetValue(i)));
          AppendToStack(currentStack, enumMacro);
          Traverse(attributes, currentStack, result, index + 1);
          currentStack.Pop();
        }
      }

      if (attributes[index] is ShaderStringRange) {

        var stringRange = (ShaderStringRange)attributes[index];

        var choices = stringRange.Choices;

        // Each string choice is passed through as the macro value, one branch per choice. An empty
        // choice list adds no combinations for that path.
        for (int i = 0; i < choices.Count; i++) {

          var enumMacro = new ShaderMacro(stringRange.Name, choices[i]);
          AppendToStack(currentStack, enumMacro);
          Traverse(attributes, currentStack, result, index + 1);
          currentStack.Pop();
        }

      }

    }
  }
}
