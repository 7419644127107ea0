/*
 * Callbacks for reporting progress through a run and its numbered steps.
 */
using System;

namespace DorveNia
{
    public interface IProgressListener
    {
        void Start();
        void StartStep(Int32 iStartProgress, Int32 iFinishProgress, String stepIntro);
        void SubProgress(Int32 iSubProgress);
        void FinishStep();
        void Finish();
    }
}
