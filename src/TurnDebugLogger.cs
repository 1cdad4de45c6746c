/*
 * Collects per-turn debug logs for monsters while IsActive is set. StartTurn opens a TurnInfo with
 * the monster's remaining and actual action points, Log and LogManeuver add entries to the latest
 * TurnInfo tagged with the state or maneuver name and position, and SaveToFile writes every turn
 * as text through FileManager. Recording checks the flag but saving does not, and turns stay in
 * call order, never cleared here.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace MELLAFEN
{
    [RegisterInState]
    public class TurnDebugLogger
    {
        private List<TurnInfo> _turnInfos = new List<TurnInfo>();

        /// <summary>
        /// Null when no turn has been started; Log and LogManeuver dereference it, so StartTurn
        /// must have run while active before they are called.
        /// </summary>
        private TurnInfo LastInfo => _turnInfos.Count == 0 ? null : _turnInfos[^1];

        /// <summary>
        /// Log and LogManeuver add to whichever TurnInfo was started last, so entries made after
        /// turning this on but before the next StartTurn land in an older turn.
        /// </summary>
        public bool IsActive;

        /// <summary>
        /// A read-only view of the same list rather than a copy, so it also shows turns added
        /// later.
        /// </summary>
        public IReadOnlyList<TurnInfo> TurnInfos => _turnInfos;


        public void Log(Monster monster, string info)
        {
            if (!IsActive)
            {
                return;
            }

            var logInfo = new LogInfo
            {
                StateName = monster.Behaviour.StateDebugName,
                Position = monster.CreatureData.Position,
                Message = info
            };

            LastInfo.Logs.Add(logInfo);
        }

        public void LogManeuver(Monster monster, string info)
        {
            if (!IsActive)
            {
                return;
            }

            var logInfo = new LogInfo
            {
                StateName = monster.Behaviour.ManeuverDebugName,
                Position = monster.CreatureData.Position,
                Message = info
            };

            LastInfo.Logs.Add(logInfo);
        }

        public void StartTurn(Monster monster)
        {
            if (!IsActive)
            {
                return;
            }

            // ActionPointsLeft is stored as APLeft and GetActualActionPoints as MaxAPs at the
            // moment the turn starts.
            var monsterTurnInfo = new TurnInfo(monster, monster.ActionPointsLeft,
                monster.GetActualActionPoints());

            _turnInfos.Add(monsterTurnInfo);
        }

        public void SaveToFile()
        {
            // The name embeds the local time down to the minute, so two saves within the same
            // minute use the same file name.
            var fileName = $"{DateTime.Now:yyyy-MM-dd-HH-mm}-turn-logs.txt";
            var stringBuilder = new StringBuilder();

            foreach (var turnInfo in _turnInfos)
            {
                turnInfo.AddInfo(stringBuilder);
            }

            SingletonMonoBehaviour<FileManager>.Instance.SaveFile(fileName, stringBuilder.ToString());
        }

        /// <summary>
        /// One monster's turn: the snapshot taken by StartTurn plus the log entries added during
        /// that turn.
        /// </summary>
        public class TurnInfo
        {
            public readonly Monster Monster;
            public readonly int APLeft;
            public readonly int MaxAPs;
            public readonly List<LogInfo> Logs = new List<LogInfo>();

            public TurnInfo(Monster monster, int apLeft, int maxAPs)
            {
                Monster = monster;
                APLeft = apLeft;
                MaxAPs = maxAPs;
            }

            /// <summary>
            /// Writes a header with creature data, group index and AP as left/max, then one
            /// indented line per log entry.
            /// </summary>
            public void AddInfo(StringBuilder stringBuilder)
            {
                stringBuilder.AppendLine(
                    $"{Monster.CreatureData}, Group: {Monster.GroupIndex}; {APLeft}/{MaxAPs}AP");

                for (int i = 0; i < Logs.Count; i++)
                {
                    var logInfo = Logs[i];

                    // A blank line is inserted whenever an entry's state name differs from the
                    // previous one, e.g. states A, A, B give lines A, A, blank, B.
                    if (i != 0 && Logs[i - 1].StateName != logInfo.StateName)
                    {
                        stringBuilder.AppendLine();
                    }

                    stringBuilder.AppendLine($"     {logInfo.StateName} at {logInfo.Position}: {logInfo.Message}");
                }
            }

            /// <summary>
            /// Same layout as the plain overload, but the header text is wrapped in idColor, the AP
            /// part and each state/position prefix in stateColor, and the message stays uncoloured.
            /// </summary>
            public void AddInfo(StringBuilder stringBuilder, Color idColor, Color stateColor)
            {
                stringBuilder.AppendLine(
                    FormatHelper.WrapInColor($"{Monster.CreatureData}, Group: {Monster.GroupIndex};", idColor) +
                    FormatHelper.WrapInColor($"{APLeft}/{MaxAPs}AP", stateColor));

                for (int i = 0; i < Logs.Count; i++)
                {
                    var logInfo = Logs[i];

                    if (i != 0 && Logs[i - 1].StateName != logInfo.StateName)
                    {
                        stringBuilder.AppendLine();
                    }

                    stringBuilder.AppendLine(
                        FormatHelper.WrapInColor($"      {logInfo.StateName} at {logInfo.Position}", stateColor) +
                        " : " + logInfo.Message);
                }
            }
        }

        /// <summary>
        /// One log entry: the state or maneuver name, the monster's cell and the message.
        /// </summary>
        public struct LogInfo
        {
            public string StateName;
            public CellPosition Position;
            public string Message;
        }
    }
}
