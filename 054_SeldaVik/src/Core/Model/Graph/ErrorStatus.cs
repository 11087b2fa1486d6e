namespace SeldaVik.Core.Model.Graph
{
  /// <summary>
 /// Represents the error state of a node or link. Can also represent warning states in the future.
 /// </summary>
 public enum ErrorStatus
 {
     /// <summary>
     /// No Error
     /// </summary>
     None,
     
     /// <summary>
     /// Warning State
     /// </summary>
     Warning,

     /// <summary>
     /// Error State
     /// </summary>
     Error,
 }
}
