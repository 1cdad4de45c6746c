/*
 * Draws a price history as a row of pooled columns and labels the axis with months. DrawPriceChart
 * returns the old columns to the pool and builds one column per price, each compared with the
 * price before it. SetChartBarDates writes month numbers spaced by the world price update
 * interval.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace MELLAFEN
{
    public class TradeChartBar : MonoBehaviour
    {
        [SerializeField] private Pool _chartsPool;
        [SerializeField] private Transform _chartsRoot;
        [SerializeField] private TextMeshProUGUI[] _dates;
        [SerializeField] private TextMeshProUGUI[] _prices;

        private readonly List<TradeChartColumn> _columns = new List<TradeChartColumn>();

        public void DrawPriceChart(List<float> prices)
        {
            foreach (var element in _columns)
            {
                _chartsPool.Put(element.gameObject, false);
            }
            
            _columns.Clear();
            
            // Starting at 0 means the first column counts as a rise unless its price is negative.
            var prevPrice = 0f;
            
            foreach (var price in prices)
            {
                var newColumn = _chartsPool.Take().GetComponent<TradeChartColumn>();
                newColumn.transform.SetParent(_chartsRoot.transform, false);
                // Moving each column to last sibling keeps the columns in the order of the prices
                // list.
                newColumn.transform.SetAsLastSibling();
                newColumn.Initialize(price, prevPrice);
                
                _columns.Add(newColumn);
                
                prevPrice = price;
            }
        }

        public void SetChartBarDates(DateTime startDate)
        {
            for (var i = 0; i < _dates.Length; i++)
            {
                // The "MM" format gives the two-digit month; for example, a March start with a
                // 3-month interval labels 03, 06, 09 and so on.
                _dates[i].text = startDate.ToString("MM");
                startDate = startDate.AddMonths(Data.Global.WorldPriceUpdateIntervalMonths);
                
                Localization.ActualizeFontAndSize(_dates[i], TextContext.SmallNumbers);
            }
            
            foreach (var price in _prices)
            {
                Localization.ActualizeFontAndSize(price, TextContext.SmallNumbers);
            }
        }
    }
}
