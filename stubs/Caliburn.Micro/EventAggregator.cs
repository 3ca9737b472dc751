// Stand-in for Caliburn.Micro 3 (WPF MVVM framework): IEventAggregator and EventAggregator. The
// application only registers them as a singleton in its container and never publishes or
// subscribes, so they carry no members.
namespace Caliburn.Micro
{
    public interface IEventAggregator
    {
    }

    public class EventAggregator : IEventAggregator
    {
    }
}
