/*
 * Records how many implant sockets exist and which implant ids fill them; Clone copies the list so
 * the copy's edits stay separate.
 */
using System;
using System.Collections.Generic;

namespace MELLAFEN
{
  public class ImplantSocketData
  {
    [Save] public int TotalSockets;
    [Save] public List<string> InstalledImplants = new List<string>();

    public ImplantSocketData Clone()
    {
      return new ImplantSocketData
      {
        TotalSockets = TotalSockets,
        InstalledImplants = new List<string>(InstalledImplants)
      };
    }

    /// <summary>
    /// With 3 sockets and 2 installed ids this returns true; duplicate ids each count toward the
    /// total.
    /// </summary>
    public bool HasEmptySocket()
      => InstalledImplants.Count < TotalSockets;
  }
}
