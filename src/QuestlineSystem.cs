/*
 * Drives a faction's questline. Each step is a FactionQuestlineRecord that picks a strategy, and
 * that strategy's win, fail and instant fail condition lists are judged against a per-faction
 * StrategyProgressData snapshot. AdvanceQuestline picks the next step, either the step's
 * NextStepOnFail or the faction's next record in Data.FactionQuestlines order, and hands it to
 * ApplyQuestlineStep. ApplyQuestlineStep sets the faction's questline id and strategy, restarts
 * the step's time event, and may recurse into AdvanceQuestline when fail conditions already hold;
 * otherwise it calls PrepareProgressData to take fresh baselines. IsConditionsPassed reads those
 * baselines, so PrepareProgressData must run after a strategy change and before that strategy's
 * conditions are checked.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MELLAFEN
{
	public static class QuestlineSystem
	{
		public static void AdvanceQuestline(SpaceTime spaceTime, Faction faction, Factions factions, StoryTriggers storyTriggers, Stations stations, MagnumProgression magnumProgression, MagnumCargo magnumCargo, Mercenaries mercenaries, bool success)
		{
			// Holds the latest record of this faction seen so far in the scan below. The failure
			// branch leaves it null.
			FactionQuestlineRecord factionQuestlineRecord = null;
			// On failure, the strategy's fail scenario runs first. A step without NextStepOnFail
			// falls through to ordinary advancement below, exactly as if it had succeeded.
			if (!success)
			{
				FactionQuestlineRecord record = Data.FactionQuestlines.GetRecord(faction.QuestlineId, true);
				FactionStrategyRecord strategyRecord = Data.FactionStrategies.GetRecord(faction.CurrentStrategy, true);
				if (!string.IsNullOrEmpty(strategyRecord.SpaceScenarioOnFail))
				{
					SpaceGameMode.Instance.RunScenarioByStoryId(strategyRecord.SpaceScenarioOnFail);
				}
				if (!string.IsNullOrEmpty(record.NextStepOnFail))
				{
					QuestlineSystem.ApplyQuestlineStep(Data.FactionQuestlines.GetRecord(record.NextStepOnFail, true), record.Id, spaceTime, faction, storyTriggers, factions, stations, magnumProgression, magnumCargo, mercenaries);
					return;
				}
			}
			// Finds the faction's record that follows the current QuestlineId in table order.
			// Example: the faction owns A, B and C in that order and sits on B. When the scan
			// reaches C, the held record is B, which matches, so C is applied with B as the
			// previous id.
			using (IEnumerator<FactionQuestlineRecord> enumerator = Data.FactionQuestlines.Records.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					FactionQuestlineRecord questline = enumerator.Current;
					if (questline.FactionId == faction.Id)
					{
						if (factionQuestlineRecord != null && factionQuestlineRecord.Id == faction.QuestlineId)
						{
							QuestlineSystem.ApplyQuestlineStep(questline, factionQuestlineRecord.Id, spaceTime, faction, storyTriggers, factions, stations, magnumProgression, magnumCargo, mercenaries);
							return;
						}
						factionQuestlineRecord = questline;
					}
				}
			}
			// Reached when the current step is the faction's last record or is not among its
			// records, and the faction's last record is then applied. When that record is the
			// current step, it is re-entered with the same id: this restarts its timer, and
			// ApplyQuestlineStep skips the instant fail check.
			if (factionQuestlineRecord != null)
			{
				QuestlineSystem.ApplyQuestlineStep(factionQuestlineRecord, faction.QuestlineId, spaceTime, faction, storyTriggers, factions, stations, magnumProgression, magnumCargo, mercenaries);
			}
		}

		/// <summary>
		/// Resets the faction's progress snapshot for its current strategy. It stores power, tech
		/// level and reputation as baselines for the gain conditions, and seeds the counters and
		/// targets named by the win and fail conditions.
		/// </summary>
		public static void PrepareProgressData(Faction faction, SpaceTime spaceTime)
		{
			StrategyProgressData data = faction.StratProgData;
			// Local function that captures data and spaceTime. It runs for every parameter of both
			// lists, so a key present in both lists is set twice, and the fail list's value is the
			// one that stays.
			void ProcessParam(PerkParameter param, List<PerkParameter> conditions)
			{
				if (param.Name == "SReceiveItem")
				{
					// Starts this item id's counter at zero; IsConditionsPassed later compares it
					// against IReceiveItemCount.
					data.ReceivedItems[param.StrVal] = 0;
				}
				if (param.Name == "SLocationCapture")
				{
					data.StationsCapturedSOFilter = param.StrVal;
				}
				if (param.Name == "SFactionWarVictim")
				{
					// The victim id is read from the list through TryGetValue rather than taken
					// from param.StrVal.
					ItemTraitSystem.TryGetValue<string>(conditions, "SFactionWarVictim", out string victimId);
					data.FactionWarVictimId = victimId;
				}
				int maxDuration;
				// A duration is rolled only when the same list also holds IStrategyDurationMax.
				// UnityEngine.Random.Range with ints excludes its upper bound, hence the +1: a min
				// of 24 and a max of 48 give an end time 24 to 48 hours ahead.
				if (param.Name == "IStrategyDurationMin" && ItemTraitSystem.TryGetValue<int>(conditions, "IStrategyDurationMax", out maxDuration))
				{
					data.StrategyEndTime = spaceTime.Time.AddHours(UnityEngine.Random.Range(param.IntVal, maxDuration + 1));
				}
			}
			FactionStrategyRecord record = Data.FactionStrategies.GetRecord(faction.CurrentStrategy, true);
			data.Clear();
			data.Power = faction.Power;
			data.TechLevel = faction.CurrentTechLevel;
			data.Reputation = faction.PlayerReputation;
			// Backdated by one PassivePowerGainIntervalHours, so a full interval counted from
			// LastDefenseBonusGainTime has already elapsed when preparation ends.
			data.LastDefenseBonusGainTime = spaceTime.Time.AddHours(-(double)record.PassivePowerGainIntervalHours);
			using (List<PerkParameter>.Enumerator enumerator = record.WinConditions.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					PerkParameter param = enumerator.Current;
					ProcessParam(param, record.WinConditions);
				}
			}
			using (List<PerkParameter>.Enumerator enumerator = record.FailConditions.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					PerkParameter param = enumerator.Current;
					ProcessParam(param, record.FailConditions);
				}
			}
		}

		/// <summary>
		/// Returns true only when every listed condition holds: each check that does not hold adds
		/// one to failedCount. Unknown names add nothing, and an empty list returns true. On a fail
		/// list, true means the failure has occurred.
		/// </summary>
		public static bool IsConditionsPassed(Factions factions, Stations stations, SpaceTime spaceTime, StoryTriggers storyTriggers, Faction faction, Mercenaries mercenaries, MagnumCargo magnumCargo, MagnumProgression magnumProgression, List<PerkParameter> conditions)
		{
			int failedCount = 0;
			using (List<PerkParameter>.Enumerator enumerator = conditions.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					PerkParameter condition = enumerator.Current;
					if ("SStationDestroyed" == condition.Name && !StationSystem.IsStationDeleted(stations, condition.StrVal))
					{
						failedCount++;
					}
					if ("IReputation" == condition.Name)
					{
						string reputationFactionId = faction.Id;
						// An SFaction entry in the same list, when present, redirects the
						// reputation check to that faction.
						if (ItemTraitSystem.TryGetValue<string>(conditions, "SFaction", out string factionOverride))
						{
							reputationFactionId = factionOverride;
						}
						if (factions.Get(reputationFactionId, true).PlayerReputation < condition.IntVal)
						{
							failedCount++;
						}
					}
					if ("SFinishMission" == condition.Name && !storyTriggers.FinishedStoryMissions.Contains(condition.StrVal))
					{
						failedCount++;
					}
					if ("SProxyFaction" == condition.Name)
					{
						ProxyCorpDepartment department = magnumProgression.GetDepartment<ProxyCorpDepartment>();
						if (department == null || department.ProxyFactionId != condition.StrVal)
						{
							failedCount++;
						}
					}
					if ("SAliveFaction" == condition.Name && !factions.LockedFactions.Contains(faction.Id))
					{
						failedCount++;
					}
					if ("SDestroyedFaction" == condition.Name && factions.LockedFactions.Contains(faction.Id))
					{
						failedCount++;
					}
					if ("SStoryTrigger" == condition.Name && !storyTriggers.IsPassed(condition.StrVal))
					{
						failedCount++;
					}
					if ("SNoStoryTrigger" == condition.Name && storyTriggers.IsPassed(condition.StrVal))
					{
						failedCount++;
					}
					if ("SStoryTriggerContains" == condition.Name && !storyTriggers.HasPassedTriggerContains(condition.StrVal))
					{
						failedCount++;
					}
					int receiveCount;
					// Companion count keys such as IReceiveItemCount are read from the same list,
					// and when such a key is absent the condition adds nothing. An item id with no
					// counter entry counts as not received enough.
					if ("SReceiveItem" == condition.Name && ItemTraitSystem.TryGetValue<int>(conditions, "IReceiveItemCount", out receiveCount) && (!faction.StratProgData.ReceivedItems.ContainsKey(condition.StrVal) || faction.StratProgData.ReceivedItems[condition.StrVal] < receiveCount))
					{
						failedCount++;
					}
					int hasItemCount;
					if ("SPlayerHasItem" == condition.Name && ItemTraitSystem.TryGetValue<int>(conditions, "IReceiveItemCount", out hasItemCount) && MagnumCargoSystem.CountPlayerItems(magnumCargo, mercenaries, condition.StrVal) < hasItemCount)
					{
						failedCount++;
					}
					// Gain conditions compare against the baselines stored by PrepareProgressData.
					// Example: baseline power 100, current power 130 and IntVal 50 give a gain of
					// 30, which is below 50, so the check fails.
					if ("IGainPower" == condition.Name && faction.Power - faction.StratProgData.Power < condition.IntVal)
					{
						failedCount++;
					}
					if ("IGainTechLevels" == condition.Name && (faction.CurrentTechLevel - faction.StratProgData.TechLevel < (float)condition.IntVal))
					{
						failedCount++;
					}
					if ("FGainReputation" == condition.Name && faction.PlayerReputation - faction.StratProgData.Reputation < condition.FloatVal)
					{
						failedCount++;
					}
					if ("ICaptureStations" == condition.Name && faction.StratProgData.StationsCaptured < condition.IntVal)
					{
						failedCount++;
					}
					if ("ICaptureStations" == condition.Name && faction.StratProgData.StationsCaptured < condition.IntVal)
					{
						failedCount++;
					}
					int missionsCount;
					if ("SMissionsCompleted" == condition.Name && ItemTraitSystem.TryGetValue<int>(conditions, "IMissionsCompletedCount", out missionsCount) && (!faction.StratProgData.MissionsOfType.ContainsKey(condition.StrVal) || faction.StratProgData.MissionsOfType[condition.StrVal] < missionsCount))
					{
						failedCount++;
					}
					int warMissionsCount;
					if ("SFactionWarVictim" == condition.Name && ItemTraitSystem.TryGetValue<int>(conditions, "IFactionWarMissionsCount", out warMissionsCount) && (!faction.StratProgData.MissionsAgainst.ContainsKey(condition.StrVal) || faction.StratProgData.MissionsAgainst[condition.StrVal] < warMissionsCount))
					{
						failedCount++;
					}
					if ("SLocationCapture" == condition.Name)
					{
						int captureCount;
						// ILocationCaptureCount takes precedence and uses the captured-stations
						// counter. Otherwise ILocationCaptureTotal counts stations whose
						// SpaceObjectId equals the filter saved from SLocationCapture and whose
						// owner is this faction.
						if (ItemTraitSystem.TryGetValue<int>(conditions, "ILocationCaptureCount", out captureCount))
						{
							if (faction.StratProgData.StationsCaptured < captureCount)
							{
								failedCount++;
							}
						}
						else
						{
							int captureTotal;
							if (ItemTraitSystem.TryGetValue<int>(conditions, "ILocationCaptureTotal", out captureTotal))
							{
								int ownedCount = 0;
								foreach (Station station in stations.Values)
								{
									if (!(station.SpaceObjectId != faction.StratProgData.StationsCapturedSOFilter) && !(station.OwnerFactionId != faction.Id))
									{
										ownedCount++;
									}
								}
								if (ownedCount < captureTotal)
								{
									failedCount++;
								}
							}
						}
					}
					if ("SFactionDestroyed" == condition.Name)
					{
						// Holds only when the named faction owns no station at all.
						Faction destroyedFaction = factions.Get(condition.StrVal, true);
						int remainingStations = 0;
						foreach (Station factionStation in stations.Values)
						{
							if (factionStation.OwnerFactionId == destroyedFaction.Id)
							{
								remainingStations++;
							}
						}
						if (remainingStations > 0)
						{
							failedCount++;
						}
					}
					// Holds once game time reaches the StrategyEndTime rolled in
					// PrepareProgressData.
					if ("IStrategyDurationMin" == condition.Name && spaceTime.Time < faction.StratProgData.StrategyEndTime)
					{
						failedCount++;
					}
					int awaitingDays;
					// Measures days from the time event that ApplyQuestlineStep adds under the
					// current QuestlineId.
					if ("IAwaitingDays" == condition.Name && ItemTraitSystem.TryGetValue<int>(conditions, "IAwaitingDays", out awaitingDays) && !storyTriggers.HasTimeEventElapsed(faction.QuestlineId, awaitingDays, spaceTime.Time))
					{
						failedCount++;
					}
					int badReputationCount;
					if ("ICorpBadReputationCount" == condition.Name && ItemTraitSystem.TryGetValue<int>(conditions, "ICorpBadReputationCount", out badReputationCount) && !FactionSystem.CorpBadReputationCheck(factions, badReputationCount))
					{
						failedCount++;
					}
					if ("FPowerThreshold" == condition.Name)
					{
						// Fails only when current power exceeds both the stamped power times
						// FloatVal and FPowerInitialMin. Example: stamp 200, FloatVal 0.5,
						// FPowerInitialMin 150 and power 120. Power 120 exceeds 100 but not 150,
						// so the condition holds.
						ItemTraitSystem.TryGetValue<float>(conditions, "FPowerInitialMin", out float initialPowerMin);
						ItemTraitSystem.TryGetValue<string>(conditions, "SFaction", out string id);
						int power = factions.Get(id, true).Power;
						if ((float)storyTriggers.TakeFactionPowerStamp(id) * condition.FloatVal < (float)power && initialPowerMin < (float)power)
						{
							failedCount++;
						}
					}
				}
			}
			return failedCount == 0;
		}

		/// <summary>
		/// Starts a strategy's story content: the space scenario runs first. For a story mission,
		/// the mission at its station is removed, the victim faction captures that station, and
		/// only then is the story mission created.
		/// </summary>
		public static void StoryProgressionStep(string strategyId, Missions missions, Stations stations, SpaceTime spaceTime, Factions factions, MissionFactory missionFactory, TravelMetadata travelMetadata)
		{
			FactionStrategyRecord record = Data.FactionStrategies.GetRecord(strategyId, true);
			if (!string.IsNullOrEmpty(record.SpaceScenario))
			{
				SpaceGameMode.Instance.RunScenarioByStoryId(record.SpaceScenario);
			}
			if (!string.IsNullOrEmpty(record.StoryMissionId))
			{
				StoryMissionRecord storyMission = Data.StoryMissions.GetRecord(record.StoryMissionId, true);
				MissionSystem.RemoveMission(missions, storyMission.StationId);
				StationSystem.CaptureStation(stations, spaceTime, travelMetadata, factions, storyMission.StationId, storyMission.VictimFactionId);
				MissionSystem.CreateMission(missionFactory, missions, travelMetadata, storyMission, stations);
			}
		}

		/// <summary>
		/// Switches strategy and rebuilds the progress snapshot. It leaves the questline step and
		/// its time event as they are and checks no conditions.
		/// </summary>
		public static void ForceApplyStrategy(SpaceTime spaceTime, Faction faction, string strategyId)
		{
			faction.CurrentStrategy = strategyId;
			QuestlineSystem.PrepareProgressData(faction, spaceTime);
		}

		/// <summary>
		/// Enters a questline step, chooses a strategy from its drop list, and restarts the step
		/// timer used by IAwaitingDays. If instant fail conditions already hold on a step other than
		/// the previous one, it recurses into
		/// the fail branch, so a chain of failing steps advances several times in one call.
		/// </summary>
		private static void ApplyQuestlineStep(FactionQuestlineRecord nextRecord, string previousId, SpaceTime spaceTime, Faction faction, StoryTriggers storyTriggers, Factions factions, Stations stations, MagnumProgression magnumProgression, MagnumCargo magnumCargo, Mercenaries mercenaries)
		{
			faction.QuestlineId = nextRecord.Id;
			// DropManager picks one entry from the step's strategy drop list.
			faction.CurrentStrategy = DropManager.GenerateDrop<string>(nextRecord.Strategies, null);
			FactionStrategyRecord record = Data.FactionStrategies.GetRecord(faction.CurrentStrategy, true);
			// When previousId equals the new id, removing and then adding restarts the step timer
			// from the current time.
			storyTriggers.TimeEventRemove(previousId);
			storyTriggers.TimeEventAdd(nextRecord.Id, spaceTime.Time);
			// These checks run before PrepareProgressData, so gain conditions still read the
			// previous strategy's baselines. Re-entering the same step skips this check, which
			// stops a faction's last record from recursing through it again.
			if (nextRecord.Id != previousId && record.InstantFailConditions.Count > 0 && QuestlineSystem.IsConditionsPassed(factions, stations, spaceTime, storyTriggers, faction, mercenaries, magnumCargo, magnumProgression, record.InstantFailConditions))
			{
				QuestlineSystem.AdvanceQuestline(spaceTime, faction, factions, storyTriggers, stations, magnumProgression, magnumCargo, mercenaries, false);
				return;
			}
			// Fail lists with a duration key are not checked here. IStrategyDurationMin compares
			// against StrategyEndTime, and only PrepareProgressData below rolls that for the new
			// strategy.
			bool durationFailCondition = QuestlineSystem.HasDurationFailCondition(record.FailConditions);
			if (record.FailConditions.Count > 0 && !durationFailCondition && QuestlineSystem.IsConditionsPassed(factions, stations, spaceTime, storyTriggers, faction, mercenaries, magnumCargo, magnumProgression, record.FailConditions))
			{
				QuestlineSystem.AdvanceQuestline(spaceTime, faction, factions, storyTriggers, stations, magnumProgression, magnumCargo, mercenaries, false);
				return;
			}
			QuestlineSystem.PrepareProgressData(faction, spaceTime);
		}

		/// <summary>
		/// True when the list holds IStrategyDurationMin or IStrategyDurationMax.
		/// </summary>
		private static bool HasDurationFailCondition(List<PerkParameter> conditions)
		{
			foreach (PerkParameter perkParameter in conditions)
			{
				String name = perkParameter.Name;
				if (name is "IStrategyDurationMin" || name is "IStrategyDurationMax")
				{
					return true;
				}
			}
			return false;
		}
	}
}
