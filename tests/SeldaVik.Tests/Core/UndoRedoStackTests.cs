/*
 * Checks that a setter wrapped by the undo stack records each call as a command named by its
 * description, so undo restores the value before the last set and redo reapplies it.
 */
using SeldaVik.Core;
using SeldaVik.Core.Commands;
using Xunit;

namespace SeldaVik.Tests.Core
{
    public class UndoRedoStackTests
    {
        [Fact]
        public void UndoableActionIsRecordedUnderItsDescriptionAndUndoesToPreviousValue()
        {
            var stack = new UndoRedoStack();
            int value = 1;
            var set = stack.CreateUndoableAction(value, v => value = v, "Set value");

            set(5);
            set(7);
            Assert.Equal("Set value", ((INamed)stack.LastCommands[0]).Name);

            stack.Undo();
            Assert.Equal(5, value);
            stack.Redo();
            Assert.Equal(7, value);
            // Redo moves the undone entry back, so both sets are on the undo stack again.
            Assert.Equal(2, stack.UndoStackSize);
        }
    }
}
