/*
 * Keeps one input action's live key and controller bindings and stores them in PlayerPrefs. The
 * bindings start as copies of a GameKeyRecord's defaults. Save writes each list as space-separated
 * enum names under keys built from the record Id, and Load reads them back through ParseBindList.
 * ResetToDefault refills the same list instances from the record.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN
{
	public class GameKey
	{
		public GameKeyRecord Record { get; }
		public int RuntimeId { get; private set; }
		public List<KeyCode> Bind1 { get; }
		public List<KeyCode> Bind2 { get; }
		public List<ControllerAction> ControllerBind1 { get; set; }
		public List<ControllerAction> ControllerBind2 { get; set; }

		public GameKey(GameKeyRecord record, int runtimeId)
		{
			Record = record;
			RuntimeId = runtimeId;
			// The record's lists are copied, so later edits here leave the defaults intact, which
			// ResetToDefault relies on. A null list in the record makes the List constructor
			// throw.
			Bind1 = new List<KeyCode>(Record.Bind1);
			Bind2 = new List<KeyCode>(Record.Bind2);
			ControllerBind1 = new List<ControllerAction>(Record.ControllerBind1);
			ControllerBind2 = new List<ControllerAction>(Record.ControllerBind2);
		}

		public void ResetToDefault()
		{
			Bind1.Clear();
			Bind1.AddRange(Record.Bind1);
			Bind2.Clear();
			Bind2.AddRange(Record.Bind2);
			ControllerBind1.Clear();
			ControllerBind1.AddRange(Record.ControllerBind1);
			ControllerBind2.Clear();
			ControllerBind2.AddRange(Record.ControllerBind2);
		}

		public void Save()
		{
			// Enum values are joined by name, so [LeftShift, W] becomes "LeftShift W", and an
			// empty list becomes an empty string.
			var bind1 = string.Join(" ", Bind1);
			var bind2 = string.Join(" ", Bind2);
			PlayerPrefs.SetString($"GameKey.{Record.Id}.Bind1", bind1);
			PlayerPrefs.SetString($"GameKey.{Record.Id}.Bind2", bind2);
			var controllerbind1 = string.Join(" ", ControllerBind1);
			var controllerbind2 = string.Join(" ", ControllerBind2);
			PlayerPrefs.SetString($"GameKey.{Record.Id}.ControllerBind1", controllerbind1);
			PlayerPrefs.SetString($"GameKey.{Record.Id}.ControllerBind2", controllerbind2);
		}

		public void Load()
		{
			var strBind1 = PlayerPrefs.GetString($"GameKey.{Record.Id}.Bind1", string.Empty);
			var strBind2 = PlayerPrefs.GetString($"GameKey.{Record.Id}.Bind2", string.Empty);
			var strControllerBind1 = PlayerPrefs.GetString($"GameKey.{Record.Id}.ControllerBind1", string.Empty);
			var strControllerBind2 = PlayerPrefs.GetString($"GameKey.{Record.Id}.ControllerBind2", string.Empty);
			ParseBindList(strBind1, Bind1);
			ParseBindList(strBind2, Bind2);
			ParseBindList(strControllerBind1, ControllerBind1);
			ParseBindList(strControllerBind2, ControllerBind2);
		}

		public override string ToString()
		{
			return $"{Record.Id} Bind1: {Bind1}, Bind2: {Bind2}, ControllerBind1: {ControllerBind1}, ControllerBind2: {ControllerBind2}.";
		}

		private void ParseBindList<T>(string parsed, List<T> targetList) where T : Enum
		{
			// A missing or empty stored value leaves the list as it is, so the binding keeps its
			// current contents.
			if (string.IsNullOrEmpty(parsed))
			{
				return;
			}

			targetList.Clear();
			var keyStrs = parsed.Split(' ');
			foreach (var keyStr in keyStrs)
			{
				// An unknown name makes Enum.Parse throw after the list has already been cleared.
				targetList.Add((T)Enum.Parse(typeof(T), keyStr));
			}
		}
	}
}
