/*
 * Extension methods that start a DispatcherTimer, which passes the given element to a callback on
 * each tick. Every overload ends in the endCondition version. That version checks the condition
 * before each callback and stops the timer once the condition returns false. The count-based
 * overloads build the condition from a counter captured per call. The timer is already started
 * when it is returned, so callers can still stop it early.
 */
using System;
using System.Windows.Threading;

namespace Zenvanor.Web.Upload.Lib.Utils
{
    public static class Timer
    {

        public static DispatcherTimer SetTimeout<T>(this T element, int millisecond, Action<T> callback)
        {
            int c = 0;
            // Tick 1 raises c to 1 and runs the callback. Tick 2 raises it to 2, so the timer
            // stops without a second call.
            return SetInterval<T>(element, new TimeSpan(0, 0, 0, 0, millisecond), callback, (f) =>
            { return 1 >= ++c; });
        }

        /// <summary>
        /// 开启定时器
        /// </summary>
        /// <param name="millisecond">时间间隔</param>
        /// <param name="element"></param>
        /// <param name="callback">回调</param>
        public static DispatcherTimer SetInterval<T>(this T element, int millisecond, Action<T> callback)
        {
            // A null condition never stops the timer, so only a Stop call on the returned timer
            // ends it.
            return SetInterval<T>(element, new TimeSpan(0, 0, 0, 0, millisecond), callback, null);
        }

        /// <summary>
        /// 开启定时器
        /// </summary>
        /// <param name="millisecond">时间间隔</param>
        /// <param name="element"></param>
        /// <param name="callback">回调</param>
        public static DispatcherTimer SetInterval<T>(this T element, int millisecond, Action<T> callback, int count)
        {
            int c = 0;
            // With count 3, ticks 1 to 3 run the callback and tick 4 stops the timer. A count of 0
            // or less stops it on the first tick with no call.
            return SetInterval<T>(element, new TimeSpan(0, 0, 0, 0, millisecond), callback, (f) =>
            { return count >= ++c; });
        }

        /// <summary>
        /// 开启定时器
        /// </summary>
        /// <param name="interval">时间间隔</param>
        /// <param name="element"></param>
        /// <param name="callback">回调</param>
        public static DispatcherTimer SetInterval<T>(this T element, TimeSpan interval, Action<T> callback, int count)
        {
            int c = 0;
            return SetInterval<T>(element, interval, callback, (f) =>
            { return count >= ++c; });
        }


        /// <summary>
        /// 开启定时器
        /// </summary>
        /// <param name="interval">时间间隔</param>
        /// <param name="element"></param>
        /// <param name="callback">回调</param>
        /// <param name="endCondition">停止条件</param>
        public static DispatcherTimer SetInterval<T>(this T element, TimeSpan interval, Action<T> callback, Func<T, bool> endCondition)
        {
            DispatcherTimer timer = new DispatcherTimer();

            timer.Tick += (s, e) =>
            {
                //检测时间是否已经何时，如果合适则执行相关动作
                if (endCondition != null && !endCondition(element))
                {
                    // Stopping inside the handler prevents further ticks, and the return skips the
                    // callback for this tick.
                    timer.Stop();
                    return;
                }
                callback(element);
            };

            timer.Interval = interval;
            timer.Start();
            return timer;
        }

    }
}
