/*
 * Internal by default, with one member, so ClientCredentials (0) is its default.
 */
namespace MoneyS3
{
    enum GraphQLS3APIGrantType
    {
        ClientCredentials
    }
}
