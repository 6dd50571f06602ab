/*
 * The two roles a User can hold; the token stores the role's name.
 */
namespace PotterySaas.Domain.Enums;

public enum UserRole
{
    SuperAdmin,
    TenantAdmin
}
