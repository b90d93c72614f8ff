// Stand-in for Plugin.MediaManager (the phone's audio player). No audio is decoded: the player keeps a
// queue of URLs and a state (playing, paused, stopped); while playing, the position follows the real
// clock (PositionChanged every 500 ms) and a step moves it by 10 s at once. Each item's length is learnt
// in the background from its media (the local file, or the HTTP address when the server gives its
// length): PCM WAV from its header (data bytes / byte rate), MP3 by walking its frame headers. Until it
// is learnt, and for a live stream (no length given) or media it cannot read, the duration is unknown
// (TimeSpan.Zero) and the item never ends by itself. Moving to another item raises MediaItemChanged; at
// the end of an item the player raises MediaItemFinished and plays the next one, or stops after the last;
// PlayNext past the last item stops the player and raises MediaItemFinished.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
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

        /// <summary>The length, learnt from the media; zero while unknown.</summary>
        TimeSpan Duration { get; set; }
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

        public TimeSpan Duration { get; set; }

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

        /// <summary>The current item's length; zero while unknown.</summary>
        public TimeSpan Duration
        {
            get { lock (_lock) return Queue.Current?.Duration ?? TimeSpan.Zero; }
        }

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
            foreach (var item in items)
                LearnDuration(item);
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
            IMediaItem finished = null;
            int next = 0;
            lock (_lock)
            {
                if (_state != MediaPlayerState.Playing)
                    return;
                AdvanceLocked();
                position = _position;
                // At the end of a known length, the player stops; the next item, if any, plays from zero.
                if (Queue.Current.Duration > TimeSpan.Zero && position >= Queue.Current.Duration)
                {
                    finished = Queue.Current;
                    next = Queue.CurrentIndex + 1;
                    SetStateLocked(MediaPlayerState.Stopped);
                }
            }
            if (finished == null)
            {
                PositionChanged?.Invoke(this, new PositionChangedEventArgs(position));
                return;
            }
            MediaItemFinished?.Invoke(this, new MediaItemEventArgs(finished));
            PlayQueueItem(next);
        }

        static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        /// <summary>Learns the item's length in the background, as the player prepares its media.</summary>
        static async void LearnDuration(IMediaItem item)
        {
            try
            {
                byte[] bytes;
                var address = new Uri(item.MediaUri);
                if (address.IsFile)
                    bytes = File.ReadAllBytes(address.LocalPath);
                else
                {
                    using (var response = await Http.GetAsync(address, HttpCompletionOption.ResponseHeadersRead))
                    {
                        // A live stream (a radio) gives no length and is not read.
                        if (!response.IsSuccessStatusCode || response.Content.Headers.ContentLength == null)
                            return;
                        bytes = await response.Content.ReadAsByteArrayAsync();
                    }
                }
                item.Duration = WavDuration(bytes) ?? Mp3Duration(bytes);
            }
            catch (Exception)
            {
                // Media that cannot be read keeps an unknown length.
            }
        }

        /// <summary>A RIFF/WAVE file: the data chunk's bytes over the byte rate of its fmt chunk; null otherwise.</summary>
        static TimeSpan? WavDuration(byte[] b)
        {
            if (b.Length < 12 || Encoding.ASCII.GetString(b, 0, 4) != "RIFF" || Encoding.ASCII.GetString(b, 8, 4) != "WAVE")
                return null;
            long byteRate = 0;
            for (long i = 12, size; i + 8 <= b.Length; i += 8 + size + (size & 1))
            {
                string id = Encoding.ASCII.GetString(b, (int)i, 4);
                size = BitConverter.ToUInt32(b, (int)i + 4);
                if (id == "fmt " && i + 20 <= b.Length)
                    byteRate = BitConverter.ToUInt32(b, (int)i + 16);
                if (id == "data")
                    return byteRate > 0 ? TimeSpan.FromSeconds(size / (double)byteRate) : TimeSpan.Zero;
            }
            return TimeSpan.Zero;
        }

        // Kilobits per second by bitrate index: MPEG-1 layers I, II, III, then MPEG-2/2.5 layer I, layers II and III.
        static readonly int[][] Bitrates =
        {
            new[] { 0, 32, 64, 96, 128, 160, 192, 224, 256, 288, 320, 352, 384, 416, 448 },
            new[] { 0, 32, 48, 56, 64, 80, 96, 112, 128, 160, 192, 224, 256, 320, 384 },
            new[] { 0, 32, 40, 48, 56, 64, 80, 96, 112, 128, 160, 192, 224, 256, 320 },
            new[] { 0, 32, 48, 56, 64, 80, 96, 112, 128, 144, 160, 176, 192, 224, 256 },
            new[] { 0, 8, 16, 24, 32, 40, 48, 56, 64, 80, 96, 112, 128, 144, 160 },
        };

        /// <summary>MP3: after an ID3v2 tag, the frames one after the other, each its samples over its sample rate.</summary>
        static TimeSpan Mp3Duration(byte[] b)
        {
            int i = 0;
            if (b.Length >= 10 && b[0] == 'I' && b[1] == 'D' && b[2] == '3')
                i = 10 + (b[6] << 21 | b[7] << 14 | b[8] << 7 | b[9]) + ((b[5] & 0x10) != 0 ? 10 : 0);
            double seconds = 0;
            while (i + 4 <= b.Length && b[i] == 0xFF && (b[i + 1] & 0xE0) == 0xE0)
            {
                int version = (b[i + 1] >> 3) & 3, layer = 4 - ((b[i + 1] >> 1) & 3);
                int bitrate = b[i + 2] >> 4, rateIndex = (b[i + 2] >> 2) & 3, padding = (b[i + 2] >> 1) & 1;
                if (version == 1 || layer == 4 || bitrate == 0 || bitrate == 15 || rateIndex == 3)
                    break;
                // version 3 is MPEG-1, 2 MPEG-2, 0 MPEG-2.5
                int rate = new[] { 44100, 48000, 32000 }[rateIndex] >> (version == 3 ? 0 : version == 2 ? 1 : 2);
                int kbps = Bitrates[version == 3 ? layer - 1 : layer == 1 ? 3 : 4][bitrate];
                int samples = layer == 1 ? 384 : layer == 3 && version != 3 ? 576 : 1152;
                seconds += samples / (double)rate;
                i += layer == 1 ? (12 * kbps * 1000 / rate + padding) * 4 : samples / 8 * kbps * 1000 / rate + padding;
            }
            return TimeSpan.FromSeconds(seconds);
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
