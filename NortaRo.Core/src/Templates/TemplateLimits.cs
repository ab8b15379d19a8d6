/*
 * Gathers fixed size and count caps for templates as public constants; because they are const,
 * other assemblies compile the values in and must be rebuilt after any change.
 */
using System.IO.Compression;
using System.Security.Cryptography;
using NortaRo.Core.Diagnostics;
using NortaRo.Core.IO;
using NortaRo.Core.Model;

namespace NortaRo.Core.Templates
{
    public static class TemplateLimits
    {
        public const long MaxPackageBytes = 64L * 1024 * 1024;
        /// <summary>
        /// 256 * 1024 * 1024 = 268,435,456 bytes, four times MaxPackageBytes; the L suffix makes
        /// the multiplication long.
        /// </summary>
        public const long MaxExpandedBytes = 256L * 1024 * 1024;
        public const long MaxAssetBytes = 32L * 1024 * 1024;
        public const long MaxJsonBytes = 4L * 1024 * 1024;
        public const long MaxThumbBytes = 2L * 1024 * 1024;
        public const int MaxEntries = 2000;
        public const int MaxRatio = 100;
        public const int MaxJsonDepth = 32;
        public const int MaxLayouts = 200;
        public const int MaxMasters = 20;
        public const int MaxThemes = 12;
        public const int MaxSamples = 200;
        public const int MaxObjectsPerSlide = 2000;
        public const int MaxPathLength = 200;
    }
}
