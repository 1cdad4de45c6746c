/*
 * Shows a faction's current strategy: its small icon and a border, both tinted by player
 * reputation, and a description text. If the strategy record has a fail or win condition named
 * IStrategyDurationMin, the text becomes the strategy name plus the time left until the strategy
 * ends, and RefreshPerFrame is set to true.
 */
using MELLAFEN;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace MELLAFEN {
	public class QuestlinePanel : MonoBehaviour {

		[SerializeField] private Image _border = default;
		[SerializeField] private Image _factionIcon = default;
		[SerializeField] private TextMeshProUGUI _desc = default;

		public string FactionId { get; private set; }
		public bool RefreshPerFrame { get; private set; } = false;

		public void Initialize(SpaceTime spaceTime, Faction faction) {
			var record = Data.FactionStrategies.GetRecord(faction.CurrentStrategy, true);
			_factionIcon.sprite = faction.Record.Descriptor.SmallIcon;
			UIHelper.SetNativeSizeX100(_factionIcon);
			_factionIcon.color = Colors.GetFactionColorByReputation(faction.PlayerReputation);
			_border.color = _factionIcon.color;
			_desc.text = FormatHelper.GetStrategyDesc(faction.CurrentStrategy);
			FactionId = faction.Id;
			// Reset on every call, so a panel initialized again does not keep the flag from the
			// previous faction.
			RefreshPerFrame = false;
			// The localization key uses the record's overridden tag when one is set, and the
			// strategy id otherwise.
			var overrideTag = string.IsNullOrEmpty(record.OverridenTag) ? faction.CurrentStrategy : record.OverridenTag;
			foreach (var p in record.FailConditions) {
				if (p.Name == "IStrategyDurationMin") {
					// Time left is the strategy end time minus the current time; any later
					// matching condition writes the same text again.
					var duration = faction.StratProgData.StrategyEndTime - spaceTime.Time;
					_desc.text = Localization.Get($"strategy.{overrideTag}.name") + " " + FormatHelper.ToLocalizedDaysAndHours(duration);
					RefreshPerFrame = true;
				}
			}
			foreach (var p in record.WinConditions) {
				if (p.Name == "IStrategyDurationMin") {
					var duration = faction.StratProgData.StrategyEndTime - spaceTime.Time;
					_desc.text = Localization.Get($"strategy.{overrideTag}.name") + " " + FormatHelper.ToLocalizedDaysAndHours(duration);
					RefreshPerFrame = true;
				}
			}

			Localization.ActualizeFontAndSize(_desc);
		}
	}
}
