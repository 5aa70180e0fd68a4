/// <summary>
/// Base for records identified by an integer Id, which can be reassigned.
/// </summary>
public abstract class DBO
{
	protected DBO(int id)
	{
		this.Id = id;
	}

	public int Id { get; set; }
}
