namespace EvveTo.Modules.SubShaders
{
    /// <summary>
    /// The place a subshader takes in a modifier host: the displacer gives the amount, the
    /// operator reshapes it, the direction moves the position by it.
    /// </summary>
    public enum eSubShaderObjectType
    {
        Displacer,
        Direction,
        Operator
    }
}
