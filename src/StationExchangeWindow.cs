/*
 * Hosts two station pages, exchange area and station cargo, and switches between them in response
 * to item tabs. Initialize passes the station to both pages and must come before DropItemInTab,
 * which writes to that station's stash. The close button sends the interface back to its default
 * state.
 */
using UnityEngine;

namespace MELLAFEN
{
	public class StationExchangeWindow : MonoBehaviour, IItemTabTargetWindow
	{
		public StationExchangePage ExchangePage
		{
			get
			{
				return this._exchangePage;
			}
		}

		public StationCargoTradePage TradePage
		{
			get
			{
				return this._tradePage;
			}
		}

		public void Initialize(Station station, IStationExchangeHelper exchangeHelper)
		{
			this._station = station;
			this._exchangePage.Initialize(station, exchangeHelper);
			this._tradePage.Initialize(station);
		}

		public void Hide()
		{
			base.gameObject.SetActive(false);
		}

		/// <summary>
		/// Only the page that belongs to the tab's type is toggled, and the window follows the same
		/// show flag. Other tab types leave everything unchanged.
		/// </summary>
		public void Refresh(bool show, ItemTab tab)
		{
			if (tab.TabType == TabType.ExchangeArea)
			{
				base.gameObject.SetActive(show);
				this._exchangePage.gameObject.SetActive(show);
				if (show)
				{
					this._caption.ChangeLabel("ui.caption.exchangearea");
					this._exchangePage.Show();
					return;
				}
			}
			else if (tab.TabType == TabType.StationCargo)
			{
				base.gameObject.SetActive(show);
				this._tradePage.gameObject.SetActive(show);
				if (show)
				{
					this._caption.ChangeLabel("ui.caption.stationcargo");
					this._tradePage.Show();
				}
			}
		}

		public bool DropItemInTab(BasePickupItem item, ItemTab tab)
		{
			// Only the exchange area accepts drops. The item is put into the station stash, whose
			// height grows to fit it, and true is returned. Any other tab returns false.
			if (tab.TabType == TabType.ExchangeArea)
			{
				this._station.Stash.ExpandHeightAndPutItem(item);
				return true;
			}
			return false;
		}

		private void Awake()
		{
			this._closeButton.OnClick += this.CloseButtonOnClick;
		}

		private void CloseButtonOnClick(CommonButton arg1, int arg2)
		{
			UI.BackToDefault();
		}

		[SerializeField]
		private CommonButton _closeButton;

		[SerializeField]
		private LocalizableLabel _caption;

		[SubInject]
		[SerializeField]
		private StationExchangePage _exchangePage;

		[SubInject]
		[SerializeField]
		private StationCargoTradePage _tradePage;

		private Station _station;
	}
}
