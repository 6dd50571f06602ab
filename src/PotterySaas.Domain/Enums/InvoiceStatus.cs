/*
 * An invoice is either Active or Canceled.
 */
namespace PotterySaas.Domain.Enums;

public enum InvoiceStatus
{
    Active,
    Canceled
}
