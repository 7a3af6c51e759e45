// Stand-in for BepInEx logging (not served by any registry here): a log source that writes each
// line to the console, with the interpolated-string form the plug-in's calls bind to.
using System.Runtime.CompilerServices;
using System.Text;
using BepInEx.Core.Logging.Interpolation;

namespace BepInEx.Logging
{
    public sealed class ManualLogSource(string sourceName)
    {
        public string SourceName { get; } = sourceName;

        public void LogInfo(string data) => Write("Info", data);
        public void LogWarning(string data) => Write("Warning", data);
        public void LogError(string data) => Write("Error", data);

        public void LogInfo(BepInExLogInterpolatedStringHandler handler) => Write("Info", handler.ToString());
        public void LogWarning(BepInExLogInterpolatedStringHandler handler) => Write("Warning", handler.ToString());
        public void LogError(BepInExLogInterpolatedStringHandler handler) => Write("Error", handler.ToString());

        /// <summary>
        /// Writes straight to the console, whereas BepInEx raises a log event that its listeners,
        /// such as the console and the disk log, pick up.
        /// </summary>
        private void Write(string level, object data) => Console.WriteLine($"[{level,-7}:{SourceName}] {data}");
    }
}

namespace BepInEx.Core.Logging.Interpolation
{
    [InterpolatedStringHandler]
    public ref struct BepInExLogInterpolatedStringHandler
    {
        private readonly StringBuilder _builder;

        public BepInExLogInterpolatedStringHandler(int literalLength, int formattedCount)
        {
            _builder = new StringBuilder(literalLength);
        }

        public void AppendLiteral(string value) => _builder.Append(value);
        public void AppendFormatted<T>(T value) => _builder.Append(value);
        public void AppendFormatted<T>(T value, string format) =>
            _builder.Append(value is IFormattable formattable ? formattable.ToString(format, null) : value);
        public void AppendFormatted<T>(T value, int alignment) => _builder.Append(value?.ToString().PadLeft(alignment));

        public override string ToString() => _builder.ToString();
    }
}
