/*
 * Declares a timer contract holding two bool-returning callbacks, set via InitTimer or the
 * properties, and switched by StartTimer and StopTimer.
 */
using System;

namespace SyroLio.Mobile.Customs.Interface
{
    public interface ICustomTimer
    {
        bool IsTimerEnabled { get; }
        bool Loop { get; set; }
        /// <summary>
        /// Read-only here, so callers cannot change the interval through this interface.
        /// </summary>
        int Interval { get; }
        Func<bool> Callback1 { get; set; }
        Func<bool> Callback2 { get; set; }
        void InitTimer(Func<bool> callback1,Func<bool> callback2);
        void StartTimer();
        void StopTimer();
    }
}
