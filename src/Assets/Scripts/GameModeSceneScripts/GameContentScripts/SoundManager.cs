/*
 * Plays looping music and one-shot sound effects from a sound table that is read once from an XML
 * resource, and limits how many effects run at once. Awake registers the first instance in
 * GameService, loads the table into descriptors (file lists, per-sound cap, timeout) with one
 * SoundTimers per name, creates a music AudioSource and an effect AudioSource, and follows the
 * volume events. Each effect play appends its name's SoundTimers to a shared list and adds a
 * countdown of clip length plus timeout to it. Update counts these down and drops the listings
 * once every countdown for that name has expired. PlaySound checks these counts against global and
 * per-sound caps, which the frame rate tightens, before playing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Assets.Scripts.Common;
using UnityEngine;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

namespace Assets.Scripts.GameModeSceneScripts.GameContentScripts
{
    internal class SoundManager : BaseBehaviour
    {
        /// <summary>
        /// Default global cap for the PlaySound overloads that take no explicit limits. It is
        /// compared with the number of listings in _currentTimers, which is the number of effect
        /// plays whose countdown has not yet expired.
        /// </summary>
        private const int MaxTotalSoundsCount = 16;

        /// <summary>
        /// Resource path that PlayClickSound loads directly, bypassing the XML table.
        /// </summary>
        private const string ButtonClickSoundName = "button";

        private const string ButtonUnClickSoundName = "button_press";

        /// <summary>
        /// Holds one entry per effect play still counting down. A SoundTimers appears once for each
        /// of its running plays, so Count is the global number of active plays.
        /// </summary>
        private readonly List<SoundTimers> _currentTimers = new List<SoundTimers>();

        /// <summary>
        /// Holds one SoundTimers per name registered under the name attribute. The instance is
        /// reused across plays; only its listings in _currentTimers come and go.
        /// </summary>
        private readonly Dictionary<string, SoundTimers> _soundTimers =
            new Dictionary<string, SoundTimers>();

        /// <summary>
        /// Keyed by both the name and name_fast attributes, so a key may exist here without a
        /// matching _soundTimers entry.
        /// </summary>
        private readonly Dictionary<string, SoundDescriptor> _sounds =
            new Dictionary<string, SoundDescriptor>();

        /// <summary>
        /// Set only by SetMusic after a matching descriptor is found, and stays empty until then.
        /// </summary>
        public string CurrentMusic = string.Empty;

        private AudioSource _musicSource;

        private AudioSource _soundSource;

        /// <summary>
        /// Counts plays, not distinct names: three overlapping plays of one sound give 3.
        /// </summary>
        internal int CurrentSoundsCount
        {
            get { return _currentTimers.Count; }
        }

        /// <summary>
        /// Only the first instance to wake registers itself. A later instance returns at once, so
        /// it reads no XML, creates no AudioSources and subscribes to no events. The table is read
        /// before registration, and both volumes come from the saved options.
        /// </summary>
        private void Awake()
        {
            if (GameService.instance.soundManager != null)
            {
                return;
            }
            ReadXml();
            GameService.instance.soundManager = this;
            _musicSource = gameObject.AddComponent<AudioSource>();
            // Only the music source loops. Effects go through PlayOneShot on the second source, so
            // they overlap instead of replacing each other.
            _musicSource.loop = true;
            _soundSource = gameObject.AddComponent<AudioSource>();

            Options options = ProfileService.instance.options;

            _musicSource.volume = options.musicVolume;
            _soundSource.volume = options.soundVolume;

            CommonEvents.MusicVolumeChanged += MusicVolumeChanged;
            CommonEvents.SoundVolumeChanged += SoundVolumeChanged;
        }

        /// <summary>
        /// Removing a handler that was never added is a no-op in C#, so this also runs without
        /// effect on an instance that returned early from Awake.
        /// </summary>
        private void OnDestroy()
        {
            CommonEvents.MusicVolumeChanged -= MusicVolumeChanged;
            CommonEvents.SoundVolumeChanged -= SoundVolumeChanged;
        }

        private void Update()
        {
            // Iterates backwards because a SoundTimers update can remove itself from this list
            // through CompleteSoundTimer. A SoundTimers listed once per play is updated once, at
            // its first listing.
            for (int i = _currentTimers.Count - 1; i >= 0; i--)
            {
                // Only the lowest index of a batch updates it, so any RemoveAll it triggers drops
                // only entries at i or above, and the indices still to be visited stay valid.
                if (_currentTimers.IndexOf(_currentTimers[i]) == i)
                {
                    _currentTimers[i].Update();
                }
            }
        }

        private void CompleteSoundTimer(SoundTimers st)
        {
            // Removes every listing of the batch, once all its plays have expired.
            _currentTimers.RemoveAll(t => t == st);
        }

        public void PlayMusic()
        {
            Debug.Log("Music Started");
            if (_musicSource.isPlaying == false)
            {
                _musicSource.Play();
            }
        }

        public void SetMusic(string musicName)
        {
            if (SystemInfo.deviceUniqueIdentifier == "0000000000000000000000000000000000000000")
            {
                return;
            }
            Debug.Log("Music set to " + musicName);
            SoundDescriptor soundDescriptor;
            if (_sounds.TryGetValue(musicName, out soundDescriptor))
            {
                // The int overload of Random.Range excludes the upper bound, so one of the listed
                // files is picked uniformly. An unknown name leaves the current clip and
                // CurrentMusic unchanged.
                int index = Random.Range(0, soundDescriptor.Files.Count);

                _musicSource.clip = Resources.Load(soundDescriptor.Files[index]) as AudioClip;

                _musicSource.Play();

                CurrentMusic = musicName;
            }
        }

        public void StopMusic()
        {
            Debug.Log("Music Stopped");
            if (_musicSource.isPlaying)
            {
                _musicSource.Stop();
            }
        }

        /// <summary>
        /// Skips the frame-rate and count caps of PlaySound but still counts the play in
        /// _currentTimers. Indexing the dictionaries throws KeyNotFoundException for a name missing
        /// from either, including a name registered only through name_fast.
        /// </summary>
        public void PlaySoundImmediately(string soundName)
        {
            // With effects muted, nothing is played or counted, so muted calls never fill the
            // caps.
            if (_soundSource.volume == 0)
            {
                return;
            }

            SoundDescriptor descriptor = _sounds[soundName];
            SoundTimers timers = _soundTimers[soundName];
            int index = Random.Range(0, descriptor.Files.Count);

            var ac = Resources.Load(descriptor.Files[index]) as AudioClip;

            if (ac != null)
            {
                // The slot is held for the clip length plus the descriptor timeout: a 1.2 s clip
                // with timeout 0.3 occupies one slot for 1.5 s of Time.deltaTime.
                timers.Add(ac.length + descriptor.Timeout);
                _currentTimers.Add(timers);

                _soundSource.PlayOneShot(ac);
            }
            else
            {
                Debug.LogWarning("can't find sound " + soundName);
            }
        }

        public void PlaySound(string soundName, int maxSoundCount, int maxTotalSoundsCount)
        {
            if (_soundSource.volume == 0)
            {
                return;
            }

            // Counts every listing, including plays whose clip has finished but whose timeout is
            // still running.
            if (_currentTimers.Count >= maxTotalSoundsCount)
            {
                return;
            }

            SoundDescriptor descriptor = null;
            if (!_sounds.TryGetValue(soundName, out descriptor))
            {
                Debug.Log("Sound descriptor was not present :" + soundName);
                return;
            }

            SoundTimers timers = null;
            if (!_soundTimers.TryGetValue(soundName, out timers))
            {
                Debug.Log("Sound timer was not present :" + soundName);
                return;
            }

            // Without a TimeManager the rate is taken as 20, which falls in the halving branch
            // below. Below 10 fps no effect is played at all.
            TimeManager tm = GameService.instance.timeManager;
            int currentFps = tm != null ? tm.Fps : 20;
            if (currentFps < 10)
            {
                return;
            }
            if (currentFps < 30)
            {
                // Between 10 and 29 fps the per-sound cap, combined with the descriptor's, is
                // halved rounding up, never below 1: 5 becomes 3, 1 stays 1.
                maxSoundCount = Math.Max((Math.Min(maxSoundCount, descriptor.MaxCount) + 1) >> 1, 1);
            }
            // At 30 fps or more, with PlaySound(name) and the default MaxCount of 3, this is
            // Min(Int32.MaxValue, 3) = 3. Below 30 fps it is the halved value, 2.
            int maxCount = Math.Min(maxSoundCount, descriptor.MaxCount);

            // timers.Count is the number of this name's plays still counting down, so a fourth
            // overlapping play of a MaxCount 3 sound is dropped.
            if (timers.Count >= maxCount)
            {
                return;
            }

            // A descriptor with no files makes Random.Range(0, 0) return 0, and the indexing on
            // the next line then throws.
            int index = Random.Range(0, descriptor.Files.Count);

            var ac = Resources.Load(descriptor.Files[index]) as AudioClip;

            if (ac != null)
            {
                timers.Add(ac.length + descriptor.Timeout);
                _currentTimers.Add(timers);

                _soundSource.PlayOneShot(ac);
            }
            else
            {
                Debug.LogWarning("can't find sound " + soundName);
            }
        }

        /// <summary>
        /// Leaves only the descriptor's MaxCount and the global cap of 16 plays in force.
        /// </summary>
        public void PlaySound(string soundName)
        {
            PlaySound(soundName, Int32.MaxValue, MaxTotalSoundsCount);
        }

        /// <summary>
        /// Falls back to soundName2 only when soundName has no descriptor. The fallback is not
        /// checked here; if it is missing too, PlaySound logs and returns.
        /// </summary>
        public void PlaySoundOr(string soundName, string soundName2)
        {
            PlaySound(_sounds.ContainsKey(soundName) ? soundName : soundName2,
                      Int32.MaxValue, MaxTotalSoundsCount);
        }

        /// <summary>
        /// Goes straight to Resources and PlayOneShot, so it ignores the XML table, the caps and
        /// the zero-volume early return. A source volume of 0 still leaves it silent.
        /// </summary>
        public void PlayClickSound()
        {
            var ac = Resources.Load(ButtonClickSoundName) as AudioClip;

            _soundSource.PlayOneShot(ac);
        }

        public void PlayUnClickSound()
        {
        }

        public void PlayClickSound(string soundName)
        {
            var ac = Resources.Load(soundName) as AudioClip;

            _soundSource.PlayOneShot(ac);
        }

        public void PlayUnClickSound(string soundName)
        {
        }

        /// <summary>
        /// Handler for the volume events subscribed in Awake. A sound volume of exactly 0 also
        /// makes both PlaySound methods return early.
        /// </summary>
        private void MusicVolumeChanged(float value)
        {
            _musicSource.volume = value;
        }

        private void SoundVolumeChanged(float value)
        {
            _soundSource.volume = value;
        }

        /// <summary>
        /// Builds _sounds and _soundTimers from every sound element of the XML/soundmanager text
        /// resource. Each element yields up to two descriptors, under its name and name_fast
        /// attributes, sharing the same files, cap and timeout. Each is parsed in its own try
        /// block, so a bad entry is logged and skipped without stopping the rest.
        /// </summary>
        private void ReadXml()
        {
            var ta = Resources.Load("XML/soundmanager") as TextAsset;

            var stringReader = new StringReader(ta.text);
            string content = stringReader.ReadToEnd();
            var doc = new XmlDocument();
            // A null resolver keeps LoadXml from resolving external DTDs or entities.
            doc.XmlResolver = null;
            doc.LoadXml(content);
            XmlNodeList nodes = doc.GetElementsByTagName("sound");
            foreach (XmlNode node in nodes)
            {
                if (node.NodeType == XmlNodeType.Comment)
                {
                    continue;
                }
                try
                {
                    var dictionaryName = node.Attributes["name"];

                    if (dictionaryName != null)
                    {
                        string sName = dictionaryName.Value;
                        var sd = new SoundDescriptor();


                        // The filename attribute and each child's filename both add to Files.
                        // max_count replaces the default of 3, and timeout is parsed by
                        // NumbersParser.ParseFloat, which is passed 0f. A non-integer max_count
                        // makes int.Parse throw, which drops the entry.
                        foreach (XmlAttribute attr in node.Attributes)
                        {
                            switch (attr.Name)
                            {
                                case "filename":
                                    {
                                        sd.Files.Add(attr.Value);
                                    }
                                    break;

                                case "max_count":
                                    {
                                        sd.MaxCount = int.Parse(attr.Value);
                                    }
                                    break;

                                case "timeout":
                                    {
                                        sd.Timeout = NumbersParser.ParseFloat(attr.Value, 0f);
                                    }
                                    break;
                            }
                        }

                        foreach (XmlNode child in node.ChildNodes)
                        {
                            if (child.NodeType == XmlNodeType.Comment)
                            {
                                continue;
                            }
                            // A non-comment child without a filename attribute throws here, and
                            // the catch below then drops the whole entry.
                            sd.Files.Add(child.Attributes["filename"].Value);
                        }

                        // On a duplicate name, the first definition is kept and the error is
                        // logged.
                        if (_sounds.ContainsKey(sName))
                        {
                            Debug.LogError(string.Format("Sound '{0}' already exists!", sName));
                        }
                        else
                        {
                            _sounds.Add(sName, sd);
                            _soundTimers.Add(sName, new SoundTimers());
                        }
                    }
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }


                try
                {
                    var faseterDictionaryName = node.Attributes["name_fast"];

                    if (faseterDictionaryName != null)
                    {
                        string sName = faseterDictionaryName.Value;
                        var sd = new SoundDescriptor();


                        foreach (XmlAttribute attr in node.Attributes)
                        {
                            switch (attr.Name)
                            {
                                case "filename":
                                    {
                                        sd.Files.Add(attr.Value);
                                    }
                                    break;

                                case "max_count":
                                    {
                                        sd.MaxCount = int.Parse(attr.Value);
                                    }
                                    break;

                                case "timeout":
                                    {
                                        sd.Timeout = NumbersParser.ParseFloat(attr.Value, 0f);
                                    }
                                    break;
                            }
                        }

                        foreach (XmlNode child in node.ChildNodes)
                        {
                            if (child.NodeType == XmlNodeType.Comment)
                            {
                                continue;
                            }
                            sd.Files.Add(child.Attributes["filename"].Value);
                        }

                        // Registers only a descriptor, with no SoundTimers and no duplicate check.
                        // A repeated key makes Add throw, which the catch below logs.
                        _sounds.Add(sName, sd);
                    }
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        #region Nested type: SoundDescriptor

        /// <summary>
        /// Per-name playback settings. MaxCount defaults to 3 and Timeout to 0 when the XML omits
        /// them.
        /// </summary>
        private class SoundDescriptor
        {
            internal readonly List<String> Files = new List<string>();
            internal int MaxCount = 3;
            internal Single Timeout;
        }

        #endregion

        #region Nested type: SoundTimers

        /// <summary>
        /// Holds the remaining seconds of each running play of one sound name.
        /// </summary>
        private class SoundTimers
        {
            private readonly List<float> _timers = new List<float>();

            public int Count
            {
                get { return _timers.Count; }
            }

            internal void Add(Single timer)
            {
                _timers.Add(timer);
            }

            /// <summary>
            /// Subtracts the frame's Time.deltaTime from every countdown and removes expired ones,
            /// walking backwards so indices stay valid. When none are left, it asks the manager
            /// registered in GameService to drop all listings of this batch. With countdowns of 0.5
            /// and 1.5 and a 1 s step, one countdown remains and the listings stay.
            /// </summary>
            internal void Update()
            {
                float dt = Time.deltaTime;
                SoundManager sm = GameService.instance.soundManager;
                for (int i = _timers.Count - 1; i >= 0; i--)
                {
                    _timers[i] -= dt;
                    if (_timers[i] <= 0)
                    {
                        _timers.RemoveAt(i);
                    }
                }

                if (_timers.Count == 0)
                {
                    sm.CompleteSoundTimer(this);
                }
            }
        }

        #endregion
    }
}
