using SyroLio.Mobile.Customs.Interface;
using System;
using Xamarin.Forms;

namespace SyroLio.Mobile.Customs.Implementation
{
    /// <summary>
    /// Shared 20 s timer. Callback2 runs on every tick and Callback1 on every third tick.
    /// </summary>
    public class CustomTimer : ICustomTimer
    {
        public bool IsTimerEnabled { get; set; }
        public bool Loop { get; set; }
        public int Interval { get; set; }
        public Func<bool> Callback1 { get; set; }
        public Func<bool> Callback2 { get; set; }

        /// <summary>
        /// Starts at 1, so Callback1 first runs on the second tick (40 s), then every 60 s after
        /// the reset to 0.
        /// </summary>
        int _count = 1;

        /// <summary>
        /// Counts the starts, so a loop stopped and started again within one interval ends
        /// instead of running beside the new one.
        /// </summary>
        int _starts;

        public void InitTimer(Func<bool> callback1, Func<bool> callback2)
        {
            Callback1 = callback1;
            Callback2 = callback2;
            StartTimer();
        }

        public void StartTimer()
        {
            if (!IsTimerEnabled)
            {
                Loop = true;
                IsTimerEnabled = true;
                int start = ++_starts;
                Device.StartTimer(TimeSpan.FromSeconds(20), () =>
                {
                    // A loop from before the latest start ends without running the callbacks.
                    if (start != _starts)
                        return false;

                    _count++;
                    if (_count == 3)
                    {
                        Callback1.Invoke();
                        _count = 0;
                    }

                    Callback2.Invoke();
                    
                    // A false return ends Device.StartTimer, so StopTimer takes effect at the next
                    // tick. The callbacks' return values are ignored.
                    return Loop;
                });
            }
        }


        public void StopTimer()
        {
            if (IsTimerEnabled)
            {
                IsTimerEnabled = false;
                Loop = false;
            }
        }
    }
}
