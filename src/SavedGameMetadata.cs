/*
 * Tracks a save slot's total play time and last save time. UpdateMetadata adds the time elapsed
 * since the session start to Played and restarts the session clock. Serialize and Deserialize
 * write and read only the play time and last save date, in a fixed order.
 */
using System;
using System.IO;
using UnityEngine;

namespace MELLAFEN
{
    [RegisterInState]
    public class SavedGameMetadata
    {
        private long _playedTicks;
        private DateTime _lastSavedDate;
        private DateTime _sessionStartTime;

        /// <summary>
        /// Stored as a tick count, so the value is a whole number of 100-nanosecond ticks.
        /// </summary>
        public TimeSpan Played
        {
            get => TimeSpan.FromTicks(_playedTicks);
            private set => _playedTicks = value.Ticks;
        }

        public DateTime LastSaved
        {
            get => _lastSavedDate;
            private set => _lastSavedDate = value;
        }

        public readonly int Slot;
        public bool IsAutoSave { get; set; }
        public bool IsReportSave { get; set; }

        public SavedGameMetadata(int slot)
        {
            Slot = slot;
            Played = TimeSpan.Zero;
            LastSaved = DateTime.Now;
            _sessionStartTime = DateTime.Now;
        }

        /// <summary>
        /// Restarting _sessionStartTime means each stretch of time is counted once. For example,
        /// two calls 10 and 5 minutes after the session start add 10 and then 5 minutes, not 10 and
        /// 15.
        /// </summary>
        public void UpdateMetadata()
        {
            Played += DateTime.Now - _sessionStartTime;
            _sessionStartTime = DateTime.Now;
            LastSaved = DateTime.Now;
        }
        
        /// <summary>
        /// The object initializer runs after the constructor, so the copied fields replace the
        /// constructor's fresh timestamps.
        /// </summary>
        public SavedGameMetadata Clone()
        {
            return new SavedGameMetadata(Slot)
            {
                _playedTicks = _playedTicks,
                _lastSavedDate = _lastSavedDate,
                _sessionStartTime = _sessionStartTime,
                IsAutoSave = IsAutoSave,
                IsReportSave = IsReportSave
            };
        }

        /// <summary>
        /// Slot, the save flags and the session start are not written. Deserialize must read the
        /// two values in this same order.
        /// </summary>
        public void Serialize(BinaryWriter stream)
        {
            stream.Write(_playedTicks);
            // ToBinary keeps the DateTime's Kind, which FromBinary restores.
            stream.Write(_lastSavedDate.ToBinary());
        }

        public void Deserialize(BinaryReader stream)
        {
            _playedTicks = stream.ReadInt64();
            _lastSavedDate = DateTime.FromBinary(stream.ReadInt64());
        }
    }
}
