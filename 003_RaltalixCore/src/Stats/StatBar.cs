namespace Raltalix.Core.Stats;

// Stats panel entry: a stat's name and colour, with the visible amount and the overdue slice.
public record StatBar(string Name, string Color, int Value, int Overdue)
{
}
