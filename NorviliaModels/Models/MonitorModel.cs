/*
 * Owns one collection of monitor rows. MonitorData returns that same instance on every call, so
 * all holders share the rows.
 */
using Reactive.Bindings;

namespace Norvilia.Models
{
    public class MonitorModel
    {
        private readonly ReactiveCollection<MonitorInfo> _monitorData;
        public MonitorModel()
        {
            _monitorData = new ReactiveCollection<MonitorInfo>();
        }
        public ReactiveCollection<MonitorInfo> MonitorData()
        {
            return _monitorData;
        }
    }
}
