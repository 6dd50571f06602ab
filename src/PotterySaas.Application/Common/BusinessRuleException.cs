/*
 * Thrown for a request that breaks a rule; the middleware in Program.cs answers it with 400 and
 * its message.
 */
namespace PotterySaas.Application.Common;

public class BusinessRuleException(string message) : Exception(message);
