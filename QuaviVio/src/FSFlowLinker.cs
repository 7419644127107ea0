using System.Collections.Generic;

namespace QuaviVio
{
    /// <summary>
    /// Puts the instructions of a progress in flow order.
    /// </summary>
    public class FSFlowLinker
    {
        /// <summary>
        /// The instructions reached from the start of the progress along the links, each once:
        /// the main outputs are followed first, then the go branches, the latest first.
        /// </summary>
        public static List<Instruction> Compile(Progress progress)
        {
            List<Instruction> list = new List<Instruction>();
            if (progress == null)
                return list;
            Stack<Instruction> branches = new Stack<Instruction>();
            branches.Push(progress.InstStart);
            while (branches.Count > 0)
            {
                Instruction ins = branches.Pop();
                while (ins != null && !list.Contains(ins))
                {
                    list.Add(ins);
                    if (ins.Jump != null)
                        branches.Push(ins.Jump);
                    ins = ins.NextInst;
                }
            }
            return list;
        }
    }
}
