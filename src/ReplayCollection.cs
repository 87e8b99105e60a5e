using System;
using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace WRA
{
    /// <summary>
    /// Saved root holding two separate lists. ObservableCollection lets bound views follow adds and
    /// removes.
    /// </summary>
    [Serializable()]
    public class ReplayCollection
    {
        private ObservableCollection<Replay> _replays_a = new ObservableCollection<Replay>();
        public ObservableCollection<Replay> Replays
        {
            get { return _replays_a; }
            set { _replays_a = value; }
        }

        private ObservableCollection<Replay> _Favorites_a = new ObservableCollection<Replay>();
        public ObservableCollection<Replay> Favorites
        {
            get { return _Favorites_a; }
            set { _Favorites_a = value; }
        }
    }
}
