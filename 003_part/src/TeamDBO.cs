/*
 * Holds a team's name and three display colors; equality and hashing use only the Id given to the
 * DBO base, so instances sharing an Id match whatever their names or colors.
 */
using System;

using UnityEngine;


[Serializable]
public class TeamDBO : DBO, IEquatable<TeamDBO>
{
  public TeamDBO(int id, string name, UnityEngine.Color primaryColor, UnityEngine.Color secondaryColor, UnityEngine.Color textColor) : base(id)
  {
    Name = name;
    PrimaryColor = primaryColor;
    SecondaryColor = secondaryColor;
    TextColor = textColor;
  }
  
  public string Name {
    get;
    set;
  }
  
  public UnityEngine.Color PrimaryColor {
    get;
    set;
  }

  public UnityEngine.Color SecondaryColor {
    get;
    set;
  }

  public UnityEngine.Color TextColor {
    get;
    set;
  }

  public bool Equals(TeamDBO other)
  {
    return other != null && Id == other.Id;
  }

  public override bool Equals(object obj) {
    // Any non-TeamDBO object casts to null and so compares unequal.
    return Equals (obj as TeamDBO);
  }

  public override int GetHashCode() {
    return Id.GetHashCode();
  }
}
