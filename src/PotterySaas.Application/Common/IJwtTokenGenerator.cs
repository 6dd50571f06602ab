/*
 * Issues a signed token for a user together with the time it expires.
 */
using PotterySaas.Domain.Entities;

namespace PotterySaas.Application.Common;

public interface IJwtTokenGenerator
{
    (string Token, DateTime ExpiresAt) GenerateToken(User user);
}
