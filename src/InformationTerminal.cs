/*
 * Terminal that, on interaction, shows a narrative screen with a portrait and a localized message,
 * then raises OnUsed. It only does this while its damage-stop component still animates, or when it
 * has none. Each terminal picks one tag from its list at initialization and saves that choice.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN
{
	public class InformationTerminal : MapObstacleComponent
	{
		[SerializeField]
		private List<string> _tags;

		[SerializeField]
		private StopAnimationOnDamaged _stopAnimationOnDamaged;

		[SerializeField]
		private string _nameTag = "ui.terminal.caption";

		[SerializeField]
		private string _portraitId;

		[Save]
		private string _selectedTag;

		/// <summary>
		/// The counter is static and shared by every terminal and wraps to zero at the current
		/// list's length. For example, with three tags, four terminals initialized in turn get
		/// indices 0, 1, 2, 0.
		/// </summary>
		private static int _counter;

		public event Action OnUsed = delegate
		{
		};

		public override bool IsInteractable
		{
			get
			{
				if (_stopAnimationOnDamaged != null)
				{
					return _stopAnimationOnDamaged.Animate;
				}
				return true;
			}
		}

		public override void Initialize(MapObstacle mapObstacle)
		{
			base.Initialize(mapObstacle);
			if (_counter >= _tags.Count)
			{
				_counter = 0;
			}
			_selectedTag = _tags[_counter++];
		}

		public override void RefreshVisual()
		{
			_mapObstacle.Renderer.sprite = _mapObstacle.DefaultSprite;
			_mapObstacle.BoxCollider.enabled = _mapObstacle.Interactable;
		}

		public override void DoInteraction()
		{
			if (!(_stopAnimationOnDamaged != null) || _stopAnimationOnDamaged.Animate)
			{
				ConfigTableRecord portraitRecord = Data.Portraits.GetRecord(_portraitId);
				PortraitDescriptor portrait = portraitRecord.ContentDescriptor as PortraitDescriptor;
				// The message key is built from the saved tag as "terminal." + tag + ".desc".
				string message = Localization.Get("terminal." + _selectedTag + ".desc");
				UI.Chain<NarrativeTextScreen>().Invoke(delegate(NarrativeTextScreen v)
				{
					v.Configure(portrait, _nameTag, message, null);
				})
					.Show();
				this.OnUsed();
			}
		}
	}
}
