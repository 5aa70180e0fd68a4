using System;
using System.Collections.Generic;

/// <summary>
/// Achievement.
/// 
/// There are two sprites expected per achievement.  One is of the locked achievement, and the other is of the
/// unlocked achievment.  Both of the these sprite names are generated with <see cref="Achievement.LockedSpriteName"/>
/// and <see cref="Achievement.UnlockedSpriteName"/>.  Their format is as follows:
/// 
/// quizly-trophies-0000-locked
/// quizly-trophies-0000-unlocked
/// </summary>
public class Achievement: DBO, IEquatable<Achievement>
{
	/// <summary>
	/// Generates the name of the locked trophy sprite for the achievement.
	/// Expects an id parameter passed to string.Format, for the achievement id.
	/// </summary>
	protected static readonly string LockedSpriteStringFormat = "quizly-trophies-{0:D4}-locked";
	/// <summary>
	/// Generates the name of the unlocked trophy sprite for the achievement.
	/// Expects an id parameter passed to string.Format, for the achievement id.
	/// </summary>
	protected static readonly string UnlockedSpriteStringFormat = "quizly-trophies-{0:D4}-unlocked";

	/// <summary>
	/// The json property name for <see cref="Id"/>.
	/// </summary>
	protected static readonly string IdJsonProperty = "ID";
	/// <summary>
	/// The json property name for <see cref="Name"/>.
	/// </summary>
	protected static readonly string NameJsonProperty = "Name";
	/// <summary>
	/// The json property name for <see cref="Description"/>.
	/// </summary>
	protected static readonly string DescriptionJsonProperty = "Description";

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
	/// Gets the name of the locked trophy sprite for the achievement.
	/// To be used with <see cref="Achievement.LockedSpriteStringFormat"/>
	/// </summary>
	/// <value>The name of the locked sprite.</value>
	public string LockedSpriteName {
		get {
			// D4 pads the id to at least four digits, so id 7 gives "quizly-trophies-0007-locked"
			// and id 12345 gives "quizly-trophies-12345-locked".
			return string.Format(LockedSpriteStringFormat, Id);
		}
	}
	/// <summary>
	/// Gets the name of the unlocked trophy sprite for the achievement.
	/// To be used with <see cref="Achievement.UnlockedSpriteStringFormat"/>
	/// </summary>
	/// <value>The name of the unlocked sprite.</value>
	public string UnlockedSpriteName {
		get {
			// Same padding as the locked name. The two names differ only in their final suffix.
			return string.Format(UnlockedSpriteStringFormat, Id);
		}
	}

	/// <inheritdoc/>
	public bool Equals(Achievement other) {
		// Identity is the id alone. Records with the same id but a different name or description
		// are equal.
		return other != null && Id == other.Id;
	}

	/// <inheritdoc/>
	public override bool Equals(object obj) {
		return Equals(obj as Achievement);
	}

	/// <inheritdoc/>
	public override int GetHashCode() {
		// Hashes only the id to match Equals. Keep the id unchanged while the object is a key in a
		// hash set or dictionary.
		return Id.GetHashCode();
	}

	/// <summary>
	/// Create a new Achievement from a json object (as returned from <see cref="RuntimeService.Perform"/>).
	/// </summary>
	/// <param name="json">A json object, such as those that are returned from <see cref="RuntimeService.Perform"/>.</param>
	/// <returns>An <see cref="Achievement"/> derived from the supplied json object.</returns>
	public static Achievement FromJson(Dictionary<string, object> json) {
		// A null json object yields null rather than an exception.
		Achievement retval = null;
		if(json != null) {
			// The JSON number arrives boxed as a long. It must be unboxed as long before
			// narrowing, because casting a boxed long straight to int throws. A missing key throws
			// KeyNotFoundException.
			int id = (int)((long)json[Achievement.IdJsonProperty]);
			string name = (string)json[Achievement.NameJsonProperty];
			string description = (string)json[Achievement.DescriptionJsonProperty];
			retval = new Achievement(id, name, description);
		}
		return retval;
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="Achievement"/> class.
	/// </summary>
	/// <param name="id">Achievement.</param>
	/// <param name="name">Name.</param>
	/// <param name="description">Description.</param>
	public Achievement(int id, string name, string description) : base(id) {
		Name = name;
		Description = description;
	}
}
