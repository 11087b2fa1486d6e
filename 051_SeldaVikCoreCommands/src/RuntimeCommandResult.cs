/*
 * Immutable outcome of a runtime command: a success flag and a message, with a null or empty
 * message stored as an empty string, and SuccessResult builds a new instance on each access.
 */
namespace SeldaVik.Core.Commands
{
    public class RuntimeCommandResult
    {
        public readonly bool Success;

        public readonly string Message;

        public RuntimeCommandResult(bool success, string message)
        {
            this.Success = success;
            this.Message = string.IsNullOrEmpty(message) ? "" : message;
        }

        public static RuntimeCommandResult SuccessResult => new RuntimeCommandResult(true, "");

        public static RuntimeCommandResult ErrorResult(string errorMessage)
        {
            return new RuntimeCommandResult(false, errorMessage);
        }
    }
}
