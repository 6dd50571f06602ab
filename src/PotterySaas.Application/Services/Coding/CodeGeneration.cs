namespace PotterySaas.Application.Services.Coding;

public record CodeGenerationInput(string? CreatorPrefix, string? MethodPrefix, string? SizePrefix, int Sequence, string Pattern);

public interface ICodeGenerationService
{
    string GenerateCode(CodeGenerationInput input);
}

/// <summary>
/// Fills the workspace's code pattern, e.g. "{CreatorPrefix}{TypePrefix}{SizePrefix}-{SequenceNumber}".
/// ProductService hands the type definition's prefix in as MethodPrefix.
/// </summary>
public class CodeGenerationService : ICodeGenerationService
{
    public string GenerateCode(CodeGenerationInput input) => input.Pattern
        .Replace("{CreatorPrefix}", input.CreatorPrefix)
        .Replace("{TypePrefix}", input.MethodPrefix)
        .Replace("{SizePrefix}", input.SizePrefix)
        .Replace("{SequenceNumber}", input.Sequence.ToString());
}
