/*
 * Holds two independent groups, De and Xq, each with an on/off flag and a string selection list;
 * both start inactive and empty.
 */
using System.Collections.Generic;

namespace Client.Entities {
  public class EinschreibenSetup {
    public List<string> DeSelection;
    public bool DeActive;
    public List<string> XqSelection;
    public bool XqActive;

    public EinschreibenSetup() {
      DeActive = false;
      DeSelection = new List<string>();
      XqActive = false;
      XqSelection = new List<string>();
    }
  }
}
