/*
 * Converts .NET property names to lower snake case for System.Text.Json. Each uppercase letter
 * becomes lowercase and gets an underscore in front, unless it is the first output character or
 * follows an underscore. Other characters pass through unchanged. For example "DeviceId" becomes
 * "device_id" and "HTTPPort" becomes "h_t_t_p_port".
 */
using System.Text;
using System.Text.Json;

namespace NorviVik.Utilities
{
    /// <summary>
    /// Custom JSON naming policy that converts PascalCase to snake_case (lower_snake_case).
    /// </summary>
    public sealed class SnakeCaseLowerNamingPolicy : JsonNamingPolicy
    {
        public static SnakeCaseLowerNamingPolicy Instance { get; } = new SnakeCaseLowerNamingPolicy();

        public override string ConvertName(string name)
        {
            // Null, empty and whitespace-only names all map to an empty string.
            if (string.IsNullOrWhiteSpace(name))
                return string.Empty;

            var sb = new StringBuilder(name.Length);
            for (int i = 0; i < name.Length; i++)
            {
                char c = name[i];
                if (char.IsUpper(c))
                {
                    if (sb.Length > 0 && sb[^1] != '_')
                        sb.Append('_');
                    sb.Append(char.ToLowerInvariant(c));
                }
                else
                {
                    sb.Append(c);
                }
            }

            return sb.ToString();
        }
    }
}
