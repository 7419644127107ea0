namespace QuaviVio.SystemInfomation
{
    /// <summary>
    /// Kind of a block. The parts of the program name some kinds in other words; those names
    /// are the same value.
    /// </summary>
    public enum InstructionType
    {
        MAINSTART,
        InstMain = MAINSTART,
        MAINEND,
        SUBSTART,
        InstFunction = SUBSTART,
        SUBRETURN,
        INTENTRY,
        InstInterrupt = INTENTRY,
        InstEvent,
        SUBCALL,
        COMMAND,
        JUMP,
        Branch = JUMP,
        CONDITION,
        Judge = CONDITION,
        Conditional = CONDITION,
        IF_CMP_Z = CONDITION,
        LOOPSTART,
        LOOP = LOOPSTART,
        RPT = LOOPSTART,
        LOOPEND,
        Loop = LOOPEND,
        // A unit of these kinds puts its go port on the left, where the jump back up is drawn.
        LoopStart = LOOPEND,
        BranchStart = JUMP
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
