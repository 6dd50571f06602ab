/*
 * Thrown when a caller asks too often; the middleware answers it with 429 and its message.
 */
namespace PotterySaas.Application.Common;

public class RateLimitException(string message) : Exception(message);
