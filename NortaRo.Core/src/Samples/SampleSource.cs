/*
 * Where a sample comes from; BuiltIn is the default value.
 */
namespace NortaRo.Core.Samples;

public enum SampleSource { BuiltIn, Personal }
