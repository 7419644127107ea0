namespace QuaviVio.SystemInfomation
{
    /// <summary>
    /// Kind of a block, as the Class of a type in the catalogue names it.
    /// </summary>
    public enum InstructionType
    {
        MAINSTART,
        MAINEND,
        SUBSTART,
        SUBRETURN,
        INTENTRY,
        InstEvent,
        SUBCALL,
        COMMAND,
        JUMP,
        CONDITION,
        LOOPSTART,
        LOOPEND
    }

    /// <summary>
    /// Where the choices of a parameter come from.
    /// </summary>
    public enum ParamKind
    {
        Integer,
        Enumerate,
        Input,
        Output,
        Moto,
        GlobalVar,
        Sub
    }
}
