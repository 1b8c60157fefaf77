/*
 * Names six user folders, implicitly numbered 0 through 5.
 */
namespace VBETools
{
    public enum KnownFolder
    {
        Contacts,
        Downloads,
        Favorites,
        Links,
        SavedGames,
        SavedSearches
    }
}
