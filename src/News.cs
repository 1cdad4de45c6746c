/*
 * Stores a saved list of news events, each with a type, a creation date, faction ids and free-form
 * string parameters.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN
{
    [RegisterInState]
    public class News : IWrapTypeOnSave
    {
        [Save] public List<NewsEvent> Values = new List<NewsEvent>();
    }
    
    public class NewsEvent
    {
        [Save] public NewsType NewsType;
        [Save] public DateTime CreationDate;
        [Save] public List<string> Factions = new List<string>();
        [Save] public List<string> Parameters = new List<string>();
    }
}
