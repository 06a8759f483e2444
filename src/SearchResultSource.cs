/*
 * Names the two places a search result can come from.
 */
namespace ZalmeVik
{
        internal enum SearchResultSource
        {
            Menu,
            Ribbon,
        };
}
