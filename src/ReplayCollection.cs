/*
 * Holds the replay list and the favorites list as ObservableCollections, so bound WPF views update
 * when items are added or removed. Assigning a new collection through a setter raises no change
 * notice.
 */
using System;
using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace WRA
{
    [Serializable()]
    public class ReplayCollection
    {
        private ObservableCollection<Replay> _Replays = new ObservableCollection<Replay>();
        public ObservableCollection<Replay> Replays
        {
            get { return _Replays; }
            set { _Replays = value; }
        }

        private ObservableCollection<Replay> _Favorites = new ObservableCollection<Replay>();
        public ObservableCollection<Replay> Favorites
        {
            get { return _Favorites; }
            set { _Favorites = value; }
        }
    }
}
