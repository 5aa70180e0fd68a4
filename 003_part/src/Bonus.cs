using System;
using System.Collections.Generic;

/// <summary>
/// Bonus.
/// This class is used to demonstrate bonus goals.
/// </summary>
public class Bonus: IEquatable<Bonus>
{
	/// <summary>
	/// The JSON property name for <see cref="Id"/>
	/// </summary>
	protected static readonly string IdJsonProperty = "ID";
	/// <summary>
	/// The json property name for <see cref="AchievementId"/>.
	/// </summary>
	protected static readonly string AchievementIdJsonProperty = "achievementID";
	/// <summary>
	/// The json property name for <see cref="Award"/>.
	/// </summary>
	protected static readonly string AwardJsonProperty = "award";
	/// <summary>
	/// The JSON property n ame for <see cref="Name"/>
	/// </summary>
	protected static readonly string NameJsonProperty = "name";
	/// <summary>
	/// The JSON property name for <see cref="Description"/>
	/// </summary>
	protected static readonly string DescriptionJsonProperty = "description";
	/// <summary>
	/// The JSON property name for <see cref="Level"/>
	/// </summary>
	protected static readonly string LevelJsonProperty = "level";
	/// <summary>
	/// The JSON property name for <see cref="Target"/>
	/// </summary>
	protected static readonly string TargetJsonProperty = "target";

	/// <summary>
	/// Gets or sets the id.
	/// </summary>
	/// <value>The id.</value>
	public int Id { get; set; }
	/// <summary>
	/// Gets or sets the achievement id.
	/// </summary>
	/// <value>The achievement id.</value>
	public int? AchievementId { get; set; }
	/// <summary>
	/// Gets or sets the award.
	/// </summary>
	/// <value>The award.</value>
	public int? Award { get; set; }
	/// <summary>
	/// Gets or sets the name.
	/// </summary>
	/// <value>The name.</value>
	public string Name { get; set; }
	/// <summary>
	/// Gets or sets the description.
	/// </summary>
	/// <value>The description.</value>
	public string Description { get; set; }
	/// <summary>
	/// Gets or sets the level.
	/// </summary>
	/// <value>The level.</value>
	public int Level { get; set; }
	/// <summary>
	/// Gets or sets the target.
	/// </summary>
	/// <value>The target.</value>
	public int Target { get; set;}

	/// <inheritdoc/>
	public bool Equals(Bonus other) {
		// Identity is the id alone. Target, level and award play no part.
		return other != null && Id == other.Id;
	}

	/// <inheritdoc/>
	public override bool Equals(object obj) {
		return Equals(obj as Bonus);
	}

	/// <inheritdoc/>
	public override int GetHashCode() {
		return Id.GetHashCode();
	}

	/// <summary>
	/// Create a new Bonus from a json object (as returned from <see cref="RuntimeService.Perform"/>).
	/// </summary>
	/// <param name="json">A json object, such as those that are returned from <see cref="RuntimeService.Perform"/>.</param>
	/// <returns>A <see cref="Bonus"/> derived from the supplied json object.</returns>
	public static Bonus FromJson(Dictionary<string, object> json) {
		Bonus retval = null;
		if(json != null) {
			object work;
			int id;
			// The id may come under "ID" or "bonusID". A present but null value counts as missing.
			// Going through ToString accepts a boxed number or a numeric string.
			if((json.TryGetValue(IdJsonProperty, out work) && work != null) ||
				(json.TryGetValue("bonusID", out work) && work != null)) {
				id = Int32.Parse(work.ToString());
			} else {
				// An id is required. Without one no Bonus is built.
				throw new ArgumentException();
			}
			// Name, description and target are required keys and throw KeyNotFoundException when
			// absent. A null target value also throws on ToString.
			string name = (string)json[NameJsonProperty];
			string description = (string)json[DescriptionJsonProperty];
			int target = Int32.Parse(json[TargetJsonProperty].ToString());
			int? achievementId = null;
			// The achievement id and award are optional and stay null when the key is absent or
			// its value is null.
			if(json.TryGetValue(AchievementIdJsonProperty, out work) && work != null) {
				achievementId = Int32.Parse(work.ToString());
			}
			int? award = null;
			if(json.TryGetValue(AwardJsonProperty, out work) && work != null) {
				award = Int32.Parse(work.ToString());
			}
			int level;
			// Any failure here falls back to level 1, whether the key is missing, the value is
			// null or the text is not an integer.
			try {
				level = Int32.Parse(json[LevelJsonProperty].ToString());
			} catch {
				level = 1;
			}
			retval = new Bonus(id, achievementId, award, name, description, level, target);
		}
		return retval;
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="Bonus"/> class.
	/// </summary>
	/// <param name="id">Identifier.</param>
	/// <param name="achievementId">Achievement identifier.</param>
	/// <param name="award">Award.</param>
	/// <param name="name">Name.</param>
	/// <param name="description">Description.</param>
	/// <param name="level">Level.</param>
	/// <param name="target">Target.</param>
	public Bonus(int id, int? achievementId, int? award, string name, string description, int level, int target) {
		Id = id;
		AchievementId = achievementId;
		Award = award;
		Name = name;
		Description = description;
		Level = level;
		Target = target;
	}
}
