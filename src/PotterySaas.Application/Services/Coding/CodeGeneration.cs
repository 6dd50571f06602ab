/*
 * Turns a code pattern into a code by replacing four placeholders with the input's prefixes and
 * sequence number.
 */
namespace PotterySaas.Application.Services.Coding;

public record CodeGenerationInput(string? CreatorPrefix, string? TypePrefix, string? SizePrefix, int Sequence, string Pattern);

public interface ICodeGenerationService
{
    string GenerateCode(CodeGenerationInput input);
}

/// <summary>
/// Fills the workspace's code pattern, e.g. "{CreatorPrefix}{TypePrefix}{SizePrefix}-{SequenceNumber}".
/// </summary>
public class CodeGenerationService : ICodeGenerationService
{
    /// <summary>
    /// A null prefix deletes its placeholder, and any other text in the pattern is kept as written;
    /// e.g. "{SizePrefix}{TypePrefix}/{CreatorPrefix}{SequenceNumber}" with L, V, M and 1 gives
    /// "LV/M1".
    /// </summary>
    public string GenerateCode(CodeGenerationInput input) => input.Pattern
        .Replace("{CreatorPrefix}", input.CreatorPrefix)
        .Replace("{TypePrefix}", input.TypePrefix)
        .Replace("{SizePrefix}", input.SizePrefix)
        .Replace("{SequenceNumber}", input.Sequence.ToString());
}
