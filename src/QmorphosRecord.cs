using System;
using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN
{
	public class QmorphosRecord : ConfigTableRecord
	{
		public string BramfaturaId { get; set; }
		
		/// <summary>
		/// Сопербники для Кмофроза, которые будут означать что монстра не нужно атаковать
		/// </summary>
		public List<string> AllyFactionIds { get; set; }

		/// <summary>
		/// Тэг локализации для вывода в UI
		/// </summary>
		public string StageLocTag { get; set; }

		/// <summary>
		/// Сколько длится этот этап
		/// </summary>
		public int MaxLevel { get; set; }

		/// <summary>
		/// Шанс порождения монстра из таблицы EcolapseCreatureDrop после смерти любого существа
		/// </summary>
		public float EcolapseChanceAfterDeath { get; set; }

		/// <summary>
		/// Шанс порождения монстра из таблицы EcolapseCreatureDrop в конце хода
		/// </summary>
		public float EcolapseChance { get; set; }

		/// <summary>
		/// Шанс мутации у монстров
		/// </summary>
		public float MutateChance { get; set; }

		/// <summary>
		/// Этот этап последний и ведёт к появлению Барона?
		/// </summary>
		public bool BaronPhase { get; set; }

		/// <summary>
		/// ID монстра для последнего этапа
		/// </summary>
		public string BaronCreatureId { get; set; }

		/// <summary>
		/// Черепа которые выпадут с Барона
		/// </summary>
		public List<Tuple<float, string>> BaronSkullsDrop { get; set; }

		/// <summary>
		/// Тэг локализации появления сообщения о Бароне
		/// </summary>
		public string BaronMessageTag { get; set; }
		
		/// <summary>
		/// Тэг локализации появления сообщения о Бароне (если Барон наш и не тронет вас)
		/// </summary>
		public string BaronFriendlyMessageTag { get; set; }

		/// <summary>
		/// Сколько длится фаза Бесконечной Охоты.
		/// </summary>
		public float HuntMemoryMult { get; set; }

		/// <summary>
		/// Может ли монстр разрушать двери кулаками
		/// </summary>
		public bool CanMeleeAttackDoor { get; set; }
		
		/// <summary>
		/// Эффект сна
		/// </summary>
		public bool Somnia { get; set; }

		/// <summary>
		/// When false, the level stops rising during this stage.
		/// </summary>
		public bool QmorphLevelGrow { get; set; }

		/// <summary>
		/// Идет бесконечная охота?
		/// </summary>
		public bool EndlessHunt { get; set; }

		/// <summary>
		/// Множитель здоровья для всех квантомонстров всех миссий
		/// </summary>
		public float HealthMult { get; set; }

		/// <summary>
		/// Множитель урона для всех квантомонстров всех миссий
		/// </summary>
		public float DamageMult { get; set; }

		public float ReplicChanceMult {get;set;}

		/// <summary>
		/// Бонус ко всему сопротивлению для всех квантомонстров
		/// </summary>
		public int AllResistBonus { get; set; }

		/// <summary>
		/// Таблица экколапса
		/// </summary>
		public List<Tuple<float, string>> EcolapseCreatureDrop { get; set; }
		
		/// <summary>
		/// Если true то каждый тик будет заэккалапсен каждый подходящий монстр
		/// </summary>
		public bool ForceEcolapseAll { get; set; }

		/// <summary>
		/// Антиреплик. Противодействует глитчевости.
		/// </summary>
		public bool GlitchedCounter { get; set; }
	}
}
