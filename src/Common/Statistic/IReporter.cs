using System.Collections.Generic;

namespace Common.Statistic
{
    /// <summary>
    /// A statistics service that ReportSystem hands each event to.
    /// </summary>
    public interface IReporter
    {
        void ReportEvent(string eventName, Dictionary<string, object> param);
    }
}
