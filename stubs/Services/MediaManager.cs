// Stand-in for Plugin.MediaManager (the phone's audio player). No audio is decoded: the player keeps a
// queue of URLs and a state (playing, paused, stopped); while playing, the position follows the real
// clock (PositionChanged every 500 ms), a step moves it by 10 s at once, and the duration stays unknown
// (TimeSpan.Zero). Moving to another item raises MediaItemChanged; PlayNext past the last item stops the
// player and raises MediaItemFinished.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MediaManager.Library;
using MediaManager.Media;
using MediaManager.Playback;

namespace MediaManager.Library
{
    public interface IMediaItem
    {
        /// <summary>The address the item plays.</summary>
        string MediaUri { get; set; }

        /// <summary>The last segment of the address's path, as written in it (no query).</summary>
        string FileName { get; set; }

        /// <summary>The title shown; the file name unless set.</summary>
        string DisplayTitle { get; set; }
    }

    public class MediaItem : IMediaItem
    {
        string _displayTitle;

        public MediaItem(string url)
        {
            MediaUri = url ?? throw new ArgumentNullException(nameof(url));
            FileName = LastSegment(url);
        }

        public string MediaUri { get; set; }

        public string FileName { get; set; }

        public string DisplayTitle
        {
            get => string.IsNullOrEmpty(_displayTitle) ? FileName : _displayTitle;
            set => _displayTitle = value;
        }

        static string LastSegment(string url)
        {
            var path = url;
            var end = path.IndexOfAny(new[] { '?', '#' });
            if (end >= 0)
                path = path.Substring(0, end);
            path = path.TrimEnd('/');
            return path.Substring(path.LastIndexOf('/') + 1);
        }
    }
}

namespace MediaManager.Media
{
    public class MediaItemEventArgs : EventArgs
    {
        public MediaItemEventArgs(IMediaItem mediaItem)
        {
            MediaItem = mediaItem;
        }

        public IMediaItem MediaItem { get; }
    }
}

namespace MediaManager.Playback
{
    public enum MediaPlayerState
    {
        Stopped,
        Playing,
        Paused
    }

    public class PositionChangedEventArgs : EventArgs
    {
        public PositionChangedEventArgs(TimeSpan position)
        {
            Position = position;
        }

        public TimeSpan Position { get; }
    }
}

namespace MediaManager
{
    /// <summary>The player's queue: the items in play order and the one playing.</summary>
    public class MediaQueue : IEnumerable<IMediaItem>
    {
        // The player changes the queue under this lock.
        internal readonly object Sync = new object();
        internal readonly List<IMediaItem> Items = new List<IMediaItem>();
        int _currentIndex = -1;

        /// <summary>The index of the current item, -1 when the queue is empty.</summary>
        public int CurrentIndex
        {
            get { lock (Sync) return _currentIndex; }
            internal set { lock (Sync) _currentIndex = value; }
        }

        public IMediaItem Current
        {
            get { lock (Sync) return _currentIndex >= 0 && _currentIndex < Items.Count ? Items[_currentIndex] : null; }
        }

        public int Count
        {
            get { lock (Sync) return Items.Count; }
        }

        /// <summary>Enumerates a copy, so the player may change the queue meanwhile.</summary>
        public IEnumerator<IMediaItem> GetEnumerator()
        {
            lock (Sync)
                return Items.ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public interface IMediaManager
    {
        MediaQueue Queue { get; }
        MediaPlayerState State { get; }
        TimeSpan Position { get; }
        TimeSpan Duration { get; }

        event EventHandler<PositionChangedEventArgs> PositionChanged;
        event EventHandler<MediaItemEventArgs> MediaItemChanged;
        event EventHandler<MediaItemEventArgs> MediaItemFinished;

        /// <summary>Resumes the current item (from the start after Stop).</summary>
        Task Play();

        /// <summary>Replaces the queue with these addresses and plays the first; returns it.</summary>
        Task<IMediaItem> Play(IEnumerable<string> urls);

        /// <summary>Replaces the queue with this address and plays it; returns its item.</summary>
        Task<IMediaItem> Play(string url);

        Task Pause();
        Task Stop();
        Task<bool> PlayNext();
        Task<bool> PlayPrevious();
        Task<bool> PlayQueueItem(int index);
        Task StepForward();
        Task StepBackward();
    }

    public class MediaManagerImplementation : IMediaManager
    {
        static readonly TimeSpan StepSize = TimeSpan.FromSeconds(10);
        const int TickMilliseconds = 500;

        readonly object _lock;
        readonly Stopwatch _clock = new Stopwatch();
        readonly Timer _timer;
        TimeSpan _position;
        MediaPlayerState _state = MediaPlayerState.Stopped;

        public MediaManagerImplementation()
        {
            _lock = Queue.Sync;
            _timer = new Timer(_ => Tick(), null, Timeout.Infinite, Timeout.Infinite);
        }

        /// <summary>The activity given to MediaManagerExtensions.Init.</summary>
        public object Activity { get; internal set; }

        public MediaQueue Queue { get; } = new MediaQueue();

        public MediaPlayerState State
        {
            get { lock (_lock) return _state; }
        }

        public TimeSpan Position
        {
            get { lock (_lock) { AdvanceLocked(); return _position; } }
        }

        /// <summary>Unknown: no audio is decoded.</summary>
        public TimeSpan Duration => TimeSpan.Zero;

        public event EventHandler<PositionChangedEventArgs> PositionChanged;
        public event EventHandler<MediaItemEventArgs> MediaItemChanged;
        public event EventHandler<MediaItemEventArgs> MediaItemFinished;

        public Task Play()
        {
            lock (_lock)
            {
                if (Queue.Current != null && _state != MediaPlayerState.Playing)
                    SetStateLocked(MediaPlayerState.Playing);
            }
            return Task.CompletedTask;
        }

        public Task<IMediaItem> Play(IEnumerable<string> urls)
        {
            if (urls == null)
                throw new ArgumentNullException(nameof(urls));
            var items = urls.Select(u => (IMediaItem)new MediaItem(u)).ToList();
            IMediaItem first;
            lock (_lock)
            {
                SetStateLocked(MediaPlayerState.Stopped);
                Queue.Items.Clear();
                Queue.Items.AddRange(items);
                Queue.CurrentIndex = items.Count > 0 ? 0 : -1;
                first = Queue.Current;
                if (first != null)
                    SetStateLocked(MediaPlayerState.Playing);
            }
            if (first != null)
                MediaItemChanged?.Invoke(this, new MediaItemEventArgs(first));
            return Task.FromResult(first);
        }

        public Task<IMediaItem> Play(string url)
        {
            return Play(new[] { url });
        }

        public Task Pause()
        {
            lock (_lock)
            {
                if (_state == MediaPlayerState.Playing)
                    SetStateLocked(MediaPlayerState.Paused);
            }
            return Task.CompletedTask;
        }

        public Task Stop()
        {
            lock (_lock)
                SetStateLocked(MediaPlayerState.Stopped);
            return Task.CompletedTask;
        }

        /// <summary>Moves to the next item; past the last one the player stops and the item is finished.</summary>
        public Task<bool> PlayNext()
        {
            IMediaItem finished = null;
            int next;
            lock (_lock)
            {
                if (Queue.Current == null)
                    return Task.FromResult(false);
                next = Queue.CurrentIndex + 1;
                if (next >= Queue.Count)
                {
                    finished = Queue.Current;
                    SetStateLocked(MediaPlayerState.Stopped);
                }
            }
            if (finished != null)
            {
                MediaItemFinished?.Invoke(this, new MediaItemEventArgs(finished));
                return Task.FromResult(false);
            }
            return PlayQueueItem(next);
        }

        /// <summary>Moves to the previous item; on the first one, starts it again from zero.</summary>
        public Task<bool> PlayPrevious()
        {
            bool restarted = false;
            int previous;
            lock (_lock)
            {
                if (Queue.Current == null)
                    return Task.FromResult(false);
                previous = Queue.CurrentIndex - 1;
                if (previous < 0)
                {
                    SetStateLocked(MediaPlayerState.Stopped);
                    SetStateLocked(MediaPlayerState.Playing);
                    restarted = true;
                }
            }
            if (restarted)
            {
                PositionChanged?.Invoke(this, new PositionChangedEventArgs(TimeSpan.Zero));
                return Task.FromResult(false);
            }
            return PlayQueueItem(previous);
        }

        /// <summary>Plays the item at this index of the queue from zero; false when there is none.</summary>
        public Task<bool> PlayQueueItem(int index)
        {
            IMediaItem item;
            lock (_lock)
            {
                if (index < 0 || index >= Queue.Count)
                    return Task.FromResult(false);
                SetStateLocked(MediaPlayerState.Stopped);
                Queue.CurrentIndex = index;
                item = Queue.Current;
                SetStateLocked(MediaPlayerState.Playing);
            }
            MediaItemChanged?.Invoke(this, new MediaItemEventArgs(item));
            return Task.FromResult(true);
        }

        public Task StepForward() => Step(StepSize);

        public Task StepBackward() => Step(-StepSize);

        /// <summary>Moves the position of the playing or paused item and reports it at once.</summary>
        Task Step(TimeSpan delta)
        {
            TimeSpan position;
            lock (_lock)
            {
                if (Queue.Current == null || _state == MediaPlayerState.Stopped)
                    return Task.CompletedTask;
                AdvanceLocked();
                _position += delta;
                if (_position < TimeSpan.Zero)
                    _position = TimeSpan.Zero;
                position = _position;
            }
            PositionChanged?.Invoke(this, new PositionChangedEventArgs(position));
            return Task.CompletedTask;
        }

        void Tick()
        {
            TimeSpan position;
            lock (_lock)
            {
                if (_state != MediaPlayerState.Playing)
                    return;
                AdvanceLocked();
                position = _position;
            }
            PositionChanged?.Invoke(this, new PositionChangedEventArgs(position));
        }

        /// <summary>Adds the time played since the last look at the clock.</summary>
        void AdvanceLocked()
        {
            if (_state != MediaPlayerState.Playing)
                return;
            _position += _clock.Elapsed;
            _clock.Restart();
        }

        /// <summary>Playing starts the clock and the ticks; paused keeps the position; stopped rewinds to zero.</summary>
        void SetStateLocked(MediaPlayerState state)
        {
            AdvanceLocked();
            _state = state;
            switch (state)
            {
                case MediaPlayerState.Playing:
                    _clock.Restart();
                    _timer.Change(TickMilliseconds, TickMilliseconds);
                    break;
                case MediaPlayerState.Paused:
                    _clock.Reset();
                    _timer.Change(Timeout.Infinite, Timeout.Infinite);
                    break;
                case MediaPlayerState.Stopped:
                    _clock.Reset();
                    _timer.Change(Timeout.Infinite, Timeout.Infinite);
                    _position = TimeSpan.Zero;
                    break;
            }
        }
    }

    public static class CrossMediaManager
    {
        /// <summary>The phone's player. Settable so a test can start from a fresh one.</summary>
        public static IMediaManager Current { get; set; } = new MediaManagerImplementation();
    }

    public static class MediaManagerExtensions
    {
        /// <summary>Binds the player to the app's activity.</summary>
        public static void Init(this IMediaManager manager, object activity)
        {
            if (manager == null)
                throw new ArgumentNullException(nameof(manager));
            if (manager is MediaManagerImplementation implementation)
                implementation.Activity = activity ?? throw new ArgumentNullException(nameof(activity));
        }
    }
}
