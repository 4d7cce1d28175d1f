namespace PelviVia.app.shared.entities;

/// <summary>
/// Creation and update dates of a row. Each Ticks column follows its date whenever the date is set,
/// so the lists can sort on the ticks.
/// </summary>
public abstract class EntityDates
{
    private DateTime createdAt;
    private DateTime updatedAt;

    protected EntityDates()
    {
        CreatedAt = DateTime.Now;
        UpdatedAt = CreatedAt;
    }

    public DateTime CreatedAt { get => createdAt; set { createdAt = value; CreatedAtTicks = value.Ticks; } }
    public long CreatedAtTicks { get; set; }
    public DateTime UpdatedAt { get => updatedAt; set { updatedAt = value; UpdatedAtTicks = value.Ticks; } }
    public long UpdatedAtTicks { get; set; }
}
