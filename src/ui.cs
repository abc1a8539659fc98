/*
 * Named strings of the apartment window. Each key's value is its string id in the strings files;
 * they are placeholder ids in the reserved block 990201+.
 */
public static class ui
{
    public enum k
    {
        RequestRepair = 990201,
        RoomerFormat = 990202,
        EmptyApartment = 990203,
        ApartmentCosts = 990204
    }
}
