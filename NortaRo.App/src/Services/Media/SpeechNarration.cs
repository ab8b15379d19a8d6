using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using NortaRo.Core.Media.Speech;

namespace NortaRo.App.Services.Media;

/// <summary>
/// Offline text-to-speech - Windows' local voices, with <see cref="PiperEngine">Piper</see> reserved
/// for neural voices. Used by lesson narration and by the Text-to-Speech lab.
/// <para>
/// Drives the Speech Platform COM automation through late binding, so the app compiles and runs on
/// machines without any particular speech SDK: with no COM server present those call sites throw at
/// runtime, which the app reports rather than failing to build. Voice names are resolved against the
/// <em>full</em> installed set - there are no hard-coded voices.
/// </para>
/// </summary>
public static class SpeechNarration
{
	private const int SpeakIsNotXml = 16; // SPF_IS_NOT_XML - speak the raw text.
	private const int SpeakAsync = 1; // SPF_ASYNC
	private const int SpeakPurge = 2; // SPF_PURGEBEFORESPEAK - cuts speech off.
	private const int Wave22kHz16BitMono = 22;
	private const int CreateForWrite = 3;
	private const int WaitSliceMs = 100;
	private const string OneCoreCategory = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Speech_OneCore\Voices";

	public const int MinRate = -10;
	public const int MaxRate = 10;

	/// <summary>
	/// Where NortaRo keeps its Piper voices, and what <see cref="Resolve">Resolve</see> checks a
	/// Piper voice reference against. Defaults to <see cref="PiperStore.Default" />.
	/// </summary>
	public static PiperStore Store { get; set; } = PiperStore.Default;

	/// The installed Windows voices, as the <c>voice</c> attribute a lesson reference uses.
	public static IReadOnlyList<string> Voices()
	{
		var ids = new List<string>();
		foreach (var voice in WindowsVoices())
		{
			ids.Add(voice.Id);
		}

		return ids;
	}

	/// Every Windows voice installed on this machine, desktop voices first, then OneCore ones.
	public static IReadOnlyList<SpeechVoiceInfo> WindowsVoices()
	{
		var voices = new List<SpeechVoiceInfo>();
		try
		{
			dynamic voice = CreateVoice();
			foreach (dynamic token in voice.GetVoices())
			{
				AddWindowsVoice(voices, token);
			}

			// OneCore tokens come second so that the duplicate check keeps the desktop entry.
			foreach (dynamic token in OneCoreTokens())
			{
				AddWindowsVoice(voices, token);
			}
		}
		catch (Exception exception) when (exception is COMException or InvalidOperationException
												or Microsoft.CSharp.RuntimeBinder.RuntimeBinderException)
		{
			// Nothing usable installed - return what was found so far.
		}

		return voices;
	}

	/// Every installed voice, whatever engine runs it - what the <c>"@</c> autocomplete and the
	/// Text-to-Speech lab's voice list offer: Windows voices and NortaRo's own Piper voices, sorted.
	public static List<SpeechVoiceInfo> AllVoices() =>
		SpeechVoiceList.Sorted(WindowsVoices().Concat(Store.InstalledVoices()));

	/// <summary>
	/// Resolves a lesson's <c>engine=""</c> / <c>voice=""</c> pair against what is installed. The
	/// Windows voices are only offered when no other engine is named; Piper voices are checked
	/// against <see cref="Store" />.
	/// </summary>
	public static SpeechVoiceChoice Resolve(string? engine, string? voice)
	{
		// Only the default engine can use Windows voices, so for a named engine the list stays
		// empty and the installed-voice enumeration is skipped.
		IReadOnlyCollection<string> windowsVoices = SpeechEngines.Normalize(engine) is null
			? (IReadOnlyCollection<string>)Voices()
			: Array.Empty<string>();

		return SpeechEngineSelection.Resolve(engine, voice, windowsVoices, Store.IsEngineInstalled, Store.InstalledVoiceKeys());
	}

	/// <summary>
	/// Synthesizes <paramref name="request" />'s speech to a WAV file at <paramref name="path" /> with
	/// whichever engine the lesson asked for (<see cref="SpeechRequest.Engine" />) - Windows' own
	/// voices by default, or - for lessons that opt in - a NortaRo Piper voice. Throws
	/// <see cref="SpeechEngineMissingException" /> for an engine this version of NortaRo doesn't understand.
	/// </summary>
	public static string Synthesize(SpeechRequest request, string path, CancellationToken ct = default)
	{
		ArgumentNullException.ThrowIfNull(request);
		var engine = SpeechEngines.Normalize(request.Engine);
		if (engine is null)
		{
			return SynthesizeToWav(request.Text, request.Voice, request.Rate, path, ct);
		}

		if (engine != "piper")
		{
			throw new SpeechEngineMissingException($"The speech engine \"{engine}\" is not available in this version of NortaRo.");
		}

		// Blocks on the asynchronous Piper call so this method keeps one synchronous contract for
		// both engines.
		return PiperEngine.SynthesizeAsync(Store, request.Text, request.Voice, request.Rate, path, ct).GetAwaiter().GetResult();
	}

	/// Speaks <paramref name="text" /> into a .wav file at <paramref name="path" /> (16-bit mono 22.05 kHz).
	public static string SynthesizeToWav(string text, string? voiceName, int rate, string path, CancellationToken ct = default)
	{
		ArgumentException.ThrowIfNullOrWhiteSpace(text);
		try
		{
			dynamic voice = CreateVoice();
			Configure(voice, voiceName, rate);

			// File object: Open writes an uncompressed wave file with a correct header.
			dynamic stream = Activator.CreateInstance(Type.GetTypeFromProgID("SAPI.SpFileStream")!)!;
			stream.Format.Type = Wave22kHz16BitMono;
			// The format type is set before Open because the header is written from it when the
			// file is opened.
			stream.Open(path, CreateForWrite, false);
			try
			{
				// The output stream must be set before Speak, otherwise speech goes to the default
				// audio device instead of the file.
				voice.AudioOutputStream = stream;
				voice.Speak(text, SpeakIsNotXml | SpeakAsync);
				// Waiting in 100 ms slices instead of one blocking wait lets a cancellation be
				// noticed within about a tenth of a second.
				while (!(bool)voice.WaitUntilDone(WaitSliceMs))
				{
					if (ct.IsCancellationRequested)
					{
						// Speaking an empty string with the purge flag discards the queued text,
						// so the file stops growing; the short wait lets the engine settle before
						// the stream is closed.
						voice.Speak(string.Empty, SpeakAsync | SpeakPurge);
						voice.WaitUntilDone(1000);
						break;
					}
				}
			}
			finally
			{
				stream.Close();
			}
		}
		catch (Exception exception) when (exception is COMException or Microsoft.CSharp.RuntimeBinder.RuntimeBinderException)
		{
			throw new InvalidOperationException($"Windows speech could not create the narration: {exception.Message}", exception);
		}

		// Checked after the stream is closed, so a cancelled run still releases the file before
		// the caller sees the cancellation.
		ct.ThrowIfCancellationRequested();

		// A RIFF/WAVE header with a plain PCM fmt chunk is 44 bytes, so a file no longer than that
		// holds a header and no samples.
		if (!File.Exists(path) || new FileInfo(path).Length <= 44)
		{
			throw new InvalidOperationException("Windows speech wrote no audio.");
		}

		return path;
	}

	private static dynamic CreateVoice()
	{
		var progid = Type.GetTypeFromProgID("SAPI.SpVoice")
					  ?? throw new InvalidOperationException("Windows speech (SAPI) is not installed.");
		return Activator.CreateInstance(progid)!;
	}

	private static void AddWindowsVoice(List<SpeechVoiceInfo> list, dynamic token)
	{
		string name = token.GetDescription();
		// The first token with a given description wins, and desktop tokens are enumerated first,
		// so a desktop voice shadows a OneCore voice of the same name.
		if (list.Exists(v => v.Id == name))
		{
			// Installed both as a desktop and a OneCore voice under the same description - keep one.
			return;
		}

		string languageCode = SpeechVoiceList.LanguageCodeFromWindows(LanguageAttribute(token));
		list.Add(new SpeechVoiceInfo(null, name, ShortName(name), languageCode, SpeechVoiceList.LanguageName(languageCode)));
	}

	/// <summary>
	/// The "Language" attribute of a voice token, or <c>null</c> when it can't be read.
	/// </summary>
	private static string? LanguageAttribute(dynamic token)
	{
		try
		{
			// A token with no Language attribute gives null, which the language lookup receives as
			// is.
			return (string?)token.GetAttribute("Language");
		}
		catch (COMException)
		{
			return null;
		}
	}

	/// <summary>"Microsoft Hazel Desktop - English (United Kingdom)" -> "Microsoft Hazel Desktop".</summary>
	private static string ShortName(string name)
	{
		int separator = name.IndexOf(" - ", StringComparison.Ordinal);
		// Requiring the separator past index 0 keeps a name that begins with " - " whole instead
		// of shortening it to an empty string.
		return separator > 0 ? name[..separator] : name;
	}

	/// <summary>
	/// Tokens in the OneCore voice category (<see cref="OneCoreCategory" />); empty when the
	/// category can't be read.
	/// </summary>
	private static List<object> OneCoreTokens()
	{
		var tokens = new List<object>();
		try
		{
			var progid = Type.GetTypeFromProgID("SAPI.SpObjectTokenCategory");
			if (progid is null)
			{
				return tokens;
			}

			dynamic category = Activator.CreateInstance(progid)!;
			// The false argument means the category is opened only if it already exists; a missing
			// key throws and yields an empty list.
			category.SetId(OneCoreCategory, false);
			foreach (dynamic token in category.EnumerateTokens())
			{
				tokens.Add(token);
			}
		}
		catch (Exception exception) when (exception is COMException or Microsoft.CSharp.RuntimeBinder.RuntimeBinderException)
		{
		}

		return tokens;
	}

	/// <summary>
	/// Sets the rate (clamped to <see cref="MinRate" />..<see cref="MaxRate" />) and, when a name is
	/// given, the voice whose description matches it exactly - desktop voices first, then OneCore
	/// voices. With no match the current voice stays.
	/// </summary>
	private static void Configure(dynamic voice, string? voiceName, int rate)
	{
		// Out-of-range rates are clamped, not rejected: a rate of 25 speaks at 10, a rate of -40
		// at -10.
		voice.Rate = Math.Clamp(rate, MinRate, MaxRate);
		// Both null and an empty name keep whatever voice the engine already has, as does a name
		// that matches nothing below.
		if (string.IsNullOrEmpty(voiceName))
		{
			return;
		}

		foreach (dynamic candidate in voice.GetVoices()) // exact description match
		{
			if ((string)candidate.GetDescription() == voiceName)
			{
				voice.Voice = candidate;
				return;
			}
		}

		foreach (dynamic candidate in OneCoreTokens()) // a OneCore voice's exact name as well
		{
			if ((string)candidate.GetDescription() == voiceName)
			{
				voice.Voice = candidate;
				return;
			}
		}
	}

	/// <summary>
	/// One asynchronous playback of a series of snippets, each with its own rate. Create, Speak as
	/// many times as needed (each flushes whatever is playing), Stop to cut off.
	/// </summary>
	public sealed class Preview
	{
		private readonly dynamic? _voice;

		public Preview()
		{
			try
			{
				_voice = CreateVoice();
			}
			catch (Exception exception) when (exception is COMException or InvalidOperationException)
			{
				// Only construction failures are caught here; a late-binding failure from the
				// constructor would still propagate.
				_voice = null; // no speech engine on this machine - Speak becomes a no-op.
			}
		}

		/// Speaks <paramref name="text" /> (plain text), immediately flushing anything already queued or playing.
		public void Speak(string text, string? voiceName, int rate)
		{
			if (_voice is null || string.IsNullOrWhiteSpace(text))
			{
				return;
			}

			try
			{
				dynamic voice = _voice;
				Configure(voice, voiceName, rate);
				// The purge flag makes each call replace the previous snippet rather than queue
				// behind it.
				voice.Speak(text, SpeakIsNotXml | SpeakAsync | SpeakPurge);
			}
			catch (Exception exception) when (exception is COMException or Microsoft.CSharp.RuntimeBinder.RuntimeBinderException)
			{
			}
		}

		public void Stop()
		{
			if (_voice is null)
			{
				return;
			}

			try
			{
				dynamic voice = _voice;
				voice.Speak(string.Empty, SpeakAsync | SpeakPurge);
			}
			catch (Exception exception) when (exception is COMException or Microsoft.CSharp.RuntimeBinder.RuntimeBinderException)
			{
			}
		}
	}
}
