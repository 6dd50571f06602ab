/*
 * Thrown when a requested record or workspace does not exist; the middleware answers it with 404
 * and its message.
 */
namespace PotterySaas.Application.Common;

public class NotFoundException(string message) : Exception(message);
