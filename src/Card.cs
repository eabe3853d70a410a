/// <summary>
/// Holds one card's stats. Name and description are fixed once built, while HP, Luck and the User
/// side flag are changed during drafting and battle.
/// </summary>
public class Card
{
    public string Name { get; private set; }
    public string Description { get; private set; }
    public byte HP { get; set; }
    public sbyte Luck { get; set; }
    public bool User { get; set; }

    public Card(string Name, string Description,byte HP, sbyte Luck, bool User)
    {
        this.Name = Name;
        this.Description = Description;
        this.HP = HP;
        this.Luck = Luck;
        this.User = User;
    }
}
