/*
 * Keeps a map from a streaming destination key to Credentials in memory and stores the whole map
 * in one file with BinaryFormatter. Init loads that file, and each method that changes the map
 * then rewrites the entire file through Save, with every access to the map under one lock object.
 * Cleanup drops entries whose key matches no active streamer module. The key is an RTMP push
 * location, an RTSP path suffix or an SRT base port written as text. Calling a changing method
 * before Init writes the in-memory map over the stored file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using NLog;
using SV2.Types;
using Utilities.Device.Core;

namespace SV2.Device.Interface
{
    /// <summary>
    /// Keeps one set of credentials per streaming destination key and persists the whole map to
    /// CredentialsFile. UpdateCredentials, RetrieveCredentials, Remove, Cleanup and Save take
    /// syncLock.
    /// </summary>
    public class StreamCredentials
    {
        private static readonly LoggerExt Log = new LoggerExt(LogManager.GetCurrentClassLogger(), "SV2.Device.Interface\\Pipeline\\StreamCredentials.cs");

        /// <summary>
        /// Keys use the default ordinal string comparison. Load replaces this instance as a whole
        /// with the deserialized map.
        /// </summary>
        private Dictionary<string, Credentials> credentialsByServerLocation = new Dictionary<string, Credentials>();

        /// <summary>
        /// Guards the map and the file. Save takes this lock again while its callers already hold
        /// it, which works because Monitor locks are reentrant on the same thread.
        /// </summary>
        private object syncLock = new object();

        private const string CredentialsFile = "/rw/config/SV2.RtmpCredentials.dat";

        public void Init()
        {
            // Reads the stored map without taking syncLock.
            Load();
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="updatedStreamCredentials"></param>
        public void UpdateCredentials(Dictionary<string, Credentials> updatedStreamCredentials)
        {
            lock (syncLock)
            {
                if (updatedStreamCredentials != null)
                {
                    // Merges rather than replaces. Keys absent from the argument keep their
                    // entries, and a null or Credentials.Empty value is skipped, so this method
                    // never deletes a key.
                    foreach (var credentialByServerLocation in updatedStreamCredentials)
                    {
                        if (credentialsByServerLocation.ContainsKey(credentialByServerLocation.Key))
                        {
                            if (credentialByServerLocation.Value != null && credentialByServerLocation.Value != Credentials.Empty)
                            {
                                credentialsByServerLocation[credentialByServerLocation.Key] = credentialByServerLocation.Value;
                            }

                        }
                        else
                        {
                            if (credentialByServerLocation.Value != null && credentialByServerLocation.Value != Credentials.Empty)
                            {
                                credentialsByServerLocation.Add(credentialByServerLocation.Key, credentialByServerLocation.Value);
                            }
                        }
                    }

                    // Runs for any non-null argument, even one that is empty or whose values were
                    // all skipped, so the file is rewritten on every such call.
                    Save();
                }
            }



        }

        public Credentials RetrieveCredentials(string key)
        {
            // Stays null when the key is unknown, so callers receive null for a destination with
            // no stored credentials.
            Credentials ret = null;
            lock (syncLock)
            {
                if (credentialsByServerLocation != null && credentialsByServerLocation.ContainsKey(key))
                {
                    ret = credentialsByServerLocation[key];
                }
            }

            return ret;
        }

        public void Remove(string key)
        {
            lock (syncLock)
            {
                // Save runs only when a key was actually removed; a missing key leaves the file
                // untouched.
                if (credentialsByServerLocation?.Remove(key) ?? false)
                {
                    Save();
                }
            }
        }

        public void Cleanup(List<IModule> activestreamerModules)
        {
            lock (syncLock)
            {
                // A null or empty list means no destination is active, so every entry is dropped
                // and the file is rewritten even if the map was already empty.
                if (activestreamerModules == null || activestreamerModules.Count == 0)
                {
                    credentialsByServerLocation.Clear();   // None used - clear all
                    Save();
                }
                else
                {
                    var forDeletion = new List<string>();
                    // Keys are collected here and removed after the loop, because removing from a
                    // Dictionary while enumerating it throws InvalidOperationException.
                    foreach (var credentialByServerLocation in credentialsByServerLocation)
                    {
                        var inUse = false;

                        foreach (var module in activestreamerModules)
                        {

                            // Each streamer type holds its key in a different setting. For
                            // example, an SRT streamer with BasePort 9000 keeps the entry keyed
                            // "9000". Modules of any other type never mark a key as in use.
                            if (module is Streamer<RTMPSettings>)
                            {
                                var rtmpDest = module as Streamer<RTMPSettings>;
                                if (rtmpDest.Settings.PushLocation == credentialByServerLocation.Key)
                                {
                                    inUse = true;
                                    break;
                                }
                            }
                            else if (module is Streamer<RTSPSettings>)
                            {
                                var rtspDest = module as Streamer<RTSPSettings>;
                                if (rtspDest.Settings.PathSuffix == credentialByServerLocation.Key)
                                {
                                    inUse = true;
                                    break;
                                }
                            }
                            else if (module is Streamer<SRTSettings>)
                            {
                                var srtDest = module as Streamer<SRTSettings>;
                                if (srtDest.Settings.BasePort.ToString() == credentialByServerLocation.Key)
                                {
                                    inUse = true;
                                    break;
                                }
                            }
                        }

                        if (!inUse)
                        {
                            forDeletion.Add(credentialByServerLocation.Key);
                        }
                    }


                    foreach (var key in forDeletion)
                    {
                        credentialsByServerLocation.Remove(key);
                    }

                    if (forDeletion.Count > 0)
                    {

                        Save();
                    }

                }
            }

        }

        private void Load()
        {
            try
            {
                var bf = new BinaryFormatter();

                // A missing file leaves the map empty as constructed. A read or deserialization
                // failure is logged and the current map is kept.
                if (File.Exists(CredentialsFile))
                {
                    using (FileStream fileStream = new FileStream(CredentialsFile, FileMode.Open))
                    {
                        credentialsByServerLocation = (Dictionary<string, Credentials>)bf.Deserialize(fileStream);
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error($"[{nameof(StreamCredentials)}/{nameof(Load)}](EXCEPTION) Failed to load credentials from \"{CredentialsFile}\" failed.", e);
            }

        }

        private void Save()
        {
            lock (syncLock)
            {
                try
                {
                    var bf = new BinaryFormatter();
                    // FileMode.Create truncates an existing file, so the whole map is written
                    // anew. If writing fails, the in-memory map still holds the change.
                    using (FileStream fileStream = new FileStream(CredentialsFile, FileMode.Create))
                    {
                        bf.Serialize(fileStream, credentialsByServerLocation);
                    }

                }
                catch (Exception e)
                {
                    Log.Error($"[{nameof(StreamCredentials)}/{nameof(Save)}](EXCEPTION) Creating \"{CredentialsFile}\" failed.", e);
                }
            }
        }

    }
}
