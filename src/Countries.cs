/// <summary>The countries a clan can name, by index (ClanInfo.country): 0 is "International".</summary>
public class Countries
{
    private static readonly string[] COUNTRIES =
    {
        "International", "Argentina", "Australia", "Brazil", "Canada", "China", "France", "Germany", "India",
        "Indonesia", "Italy", "Japan", "Mexico", "Netherlands", "Poland", "Portugal", "Russia", "South Korea",
        "Spain", "Sweden", "Turkey", "United Kingdom", "United States",
    };

    public string[] getCountries()
    {
        return COUNTRIES;
    }
}
