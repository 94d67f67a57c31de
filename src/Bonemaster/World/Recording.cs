/*
 * Plays the sanctum's singing loop as a worn cylinder record. Want must run ahead of the scene so
 * the needle clips can be borrowed. Play copies the singing object beside the original, strips its
 * scripts, attaches a Cylinder, sounds the needle drop and starts the copy one second later; Stop
 * finds that copy by its path, silences it and destroys it. The Cylinder measures its noise levels
 * once in Awake, then rewrites every audio block on the audio thread, guided only by the live flag
 * that Update and OnDisable set from the main thread.
 */
using BossKit.Core;
using UnityEngine;

namespace Bonemaster.World
{
    // The Bonemaster's recording: the sanctum's singing loop is copied and
    // its AudioSource handed to a script that plays it back as if from an
    // old cylinder, between the real needle-down and needle-up sounds.
    internal static class Recording
    {
        private const string Singing = "Boss Scene/Audio Loop Carmelita Singing"; // in the sanctum, toggled off
        /// <summary>
        /// Stop finds the copy at "Boss Scene/" plus this name, which holds because Play parents
        /// the copy beside the singing loop under Boss Scene.
        /// </summary>
        private const string Name = "Audio Loop Bonemaster Recording";
        private const string Needle = "cylinder_start";
        private const string Lift = "cylinder_end";
        private const string Sounds = "sfxstatic_assets_arealibrary";
        private const float NeedleTime = 1f; // needle down, then the music

        // Asked for ahead of the scene: the needle sounds.
        public static void Want()
        {
            BossKit.World.Borrow.Ask<AudioClip>(Needle, Sounds);
            BossKit.World.Borrow.Ask<AudioClip>(Lift, Sounds);
        }

        public static void Play()
        {
            var singing = Room.InRoom(Singing);
            // Both the object and a clip on its AudioSource are needed; without either, nothing is
            // copied or played.
            if (singing == null || singing.GetComponent<AudioSource>()?.clip == null)
            {
                BonemasterPlugin.Log.LogWarning("recording: no \"" + Singing + "\" with a clip; he plays no recording");
                return;
            }

            // Any earlier copy goes first and without the lift sound, so repeated calls leave only
            // one record playing.
            Stop(quiet: true);

            // A copy of an inactive template starts inactive itself: its AudioSource cannot play
            // on awake, and its scripts never run before they are removed.
            var was = singing.activeSelf;
            singing.SetActive(false); // keep the template's own AudioSource from starting
            var copy = Object.Instantiate(singing, singing.transform.parent);
            singing.SetActive(was);
            copy.name = Name;

            foreach (var behaviour in copy.GetComponents<MonoBehaviour>())
                Object.DestroyImmediate(behaviour); // the copy's own scripts

            var source = copy.GetComponent<AudioSource>();
            source.playOnAwake = false; // no sound until the needle is down
            source.loop = true;         // it plays on until stopped
            // Added while inactive, so the Cylinder's Awake runs at the SetActive below, after the
            // source has been configured.
            copy.AddComponent<Cylinder>();
            copy.SetActive(true);

            Sound.Play(Sound.Pick(Needle, null), copy.transform.position, 1f, 1f); // the needle drops
            source.PlayDelayed(NeedleTime);
        }

        // Lifts the needle and takes the record away. `quiet`: no lift
        // sound, for when a fresh record replaces this one.
        public static void Stop(bool quiet = false)
        {
            var copy = Room.InRoom("Boss Scene/" + Name);
            if (copy == null) return;

            var source = copy.GetComponent<AudioSource>();
            if (source != null) source.Stop(); // off the record, and the script with it
            if (!quiet) Sound.Play(Sound.Pick(Lift, null), copy.transform.position, 1f, 1f);

            // Object.Destroy takes effect at the end of the frame, when the Cylinder's OnDisable
            // drops its live flag.
            Object.Destroy(copy);
        }
    }

    // A chain of effects on the AudioSource it sits on: the take is
    // squeezed, coloured by a horn, clipped, band-limited and warped by wow
    // and flutter, then laid over rumble, surface noise, hiss and clicks.
    // It runs in OnAudioFilterRead, on the audio thread, over whatever the
    // source is currently playing.
    internal sealed class Cylinder : MonoBehaviour
    {
        // Fourth-order Butterworth as two biquads, and the second-order one.
        private const float QLow = 0.5412f;  // fourth order: the first stage's Q
        private const float QHigh = 1.3066f; // fourth order: the second stage's Q
        private const float QFlat = 0.7071f; // second order: 1/√2
        private const float CaptureLow = 150f; // recording band's low edge
        private const double SqueezeAt = -30d, SqueezeRatio = 3f; // compressor threshold (dB) and ratio
        private const double SqueezeAttack = 0.005; // ~5 ms attack
        private const double SqueezeRelease = 0.12; // ~120 ms release
        private const double SqueezeMakeUp = 8d; // make-up gain (dB)
        private const float HornPitch = 590f;  // horn resonance
        private const float HornPitchDb = 9f, HornPitchQ = 6f;
        private const float HornMode = 1150f;  // horn cone resonance
        private const float HornModeDb = 6f, HornModeQ = 4f;
        private const float EchoFeedback = 0.55f; // horn internal reflections
        /// <summary>
        /// At 48 kHz these become echo lines of 542, 658, 763 and 830 samples; their unequal
        /// lengths make the four combs peak at different frequencies.
        /// </summary>
        private static readonly float[] EchoMs = { 11.3f, 13.7f, 15.9f, 17.3f }; // reflection delays
        private const float SmearMs = 5f;  // the diaphragm's smear delay
        private const float SmearGain = 0.5f; // the smear's allpass gain
        private const float EchoShare = 0.3f; // the reflections' share of the signal
        private const float Clip = 0.06f;     // clip level
        private const float ClipBias = 0.3f;  // clip offset, as a share of the clip level
        private const float ClipGain = 2.1f;  // gain after the clip
        private const float Grain = 0.25f;    // depth of the pressing's grain
        private const float GrainLow = 300f;  // grain noise band
        private const float GrainTop = 3000f;
        private const float CaptureTop = 2000f; // recording band's top edge
        private const float Low = 350f, Top = 2600f; // playback band
        private const double Rpm = 160d;       // turns per minute
        private const double Wow = 0.0035;     // wow depth, once a turn
        private const double Flutter = 0.0005; // flutter depth
        private const double FlutterHz = 7.3;  // flutter rate
        private const double WowAbout = 0.004; // mean delay of the wow line (s)
        private const float HornLength = 0.6f, HornFeedback = 0.25f; // horn length (m) and its feedback
        private const float SoundSpeed = 343f; // m/s, dry air at room temperature
        private const float HonkHz = 1000f, HonkDb = 4f, HonkQ = 1.2f;
        private const float Drive = 2f, RumbleDb = -34f, SurfaceDb = -40f, HissDb = -58f;
        private const float RumbleLow = 25f, RumbleTop = 50f, HissTop = 6000f;
        /// <summary>
        /// Awake turns this into a per-frame chance: at 48 kHz, 8 / 48000 ≈ 0.00017, about eight
        /// random clicks a second.
        /// </summary>
        private const float ClicksPerSecond = 8f;
        private const float ClickLeast = 0.02f, ClickMost = 0.1f; // log-uniform between
        private const float ClickTail = 0.6f; // click decay per sample
        private const float TurnMiss = 0.2f; // chance a turn's click is skipped
        private static readonly float[] TurnAt = { 0.11f, 0.47f, 0.83f }; // click positions within a turn
        private static readonly float[] TurnLoud = { 0.06f, 0.025f, 0.04f }; // and their loudness
        /// <summary>
        /// OnAudioFilterRead leaves blocks with more channels than this, or with none, untouched.
        /// </summary>
        private const int Ears = 8;           // filter state per channel, up to this many channels

        /// <summary>
        /// Biquad is a mutable struct, so these fields must stay non-readonly: Run on a readonly
        /// struct field would act on a copy and lose its state. The chain runs once per frame in
        /// mono; only surface noise and hiss keep a filter per channel.
        /// </summary>
        private Biquad captureLow, hornPitch, hornMode;
        private Biquad captureTopA, captureTopB, grainLow, grainTop;
        private Biquad lowCut, honk, topA, topB, rumbleLow, rumbleA, rumbleB;
        private readonly Biquad[] surfA = new Biquad[Ears], surfB = new Biquad[Ears], hiss = new Biquad[Ears];
        private float rumbleGain, surfaceGain, hissGain, grainGain;
        private float clickChance;
        /// <summary>
        /// squeeze is the compressor's level follower; the other two are per-sample smoothing
        /// factors set in Awake.
        /// </summary>
        private double squeeze, squeezeAttack, squeezeRelease;
        private readonly float[][] echoes = new float[4][];
        /// <summary>
        /// Write positions of the four circular echo lines, each advancing one slot per frame.
        /// </summary>
        private readonly int[] echoAt = new int[4];
        /// <summary>
        /// One-slot placeholders, replaced in Awake by lines sized from the output rate.
        /// </summary>
        private float[] smear = { 0f };
        private int smearAt;
        /// <summary>
        /// Any nonzero start works; a xorshift started from zero would stay at zero.
        /// </summary>
        private uint seed = 0x9E3779B9;
        private float click;
        private int clickLeft;
        private readonly int[] turnAt = new int[3]; // sample in a record's turn: computed at Awake from the live rate
        private int turnLength;
        private double rate;
        /// <summary>
        /// Counts frames, not interleaved samples; it drives the wow phase and the position within
        /// a turn.
        /// </summary>
        private long sample;
        private float[] wowLine = { 0f };
        private int wowAt;
        private float[] horn = { 0f };
        private int hornAt;
        private AudioSource source;

        // Whether the source plays, for the audio thread.
        private volatile bool live;

        private void Awake()
        {
            source = GetComponent<AudioSource>();
            rate = AudioSettings.outputSampleRate;
            clickChance = ClicksPerSecond / (float)rate;

            var span = (int)(rate * 2); // two seconds of noise per level reading
            // Each reading resets every filter and runs the instance's own filters on noise, so
            // filter state and seed move on. Surface noise is measured on channel 0's filters
            // alone, and Reset builds those the same as every other channel's.
            rumbleGain = Gain(RumbleDb, span, x => Rumble(x));
            surfaceGain = Gain(SurfaceDb, span, x => surfB[0].Run(surfA[0].Run(x)));
            hissGain = Gain(HissDb, span, x => hiss[0].Run(x));
            // At 0 dB the grain noise is normalized to unit RMS, so Grain becomes the depth of
            // level modulation: about ±25 % at one RMS.
            grainGain = Gain(0f, span, x => grainTop.Run(grainLow.Run(x)));

            Reset((float)rate); // fresh filter state after the readings

            // At 48 kHz one turn is 48000 · 60 / 160 = 18000 frames, and the marks fall at 1980,
            // 8460 and 14940.
            turnLength = (int)(rate * 60d / Rpm);
            for (int k = 0; k < TurnAt.Length; k++) turnAt[k] = (int)(TurnAt[k] * turnLength);
            // At 48 kHz this gives 0.012 · 48000 + 4 = 580 slots, against a read distance of about
            // 192 ± 11 frames.
            wowLine = new float[(int)(WowAbout * 3 * rate) + 4]; // out to 3·WowAbout, plus room for the interpolation
            // The horn's round trip, 1.2 m at 343 m/s, comes to 168 frames at 48 kHz, about 3.5
            // ms.
            horn = new float[Mathf.Max(1, Mathf.RoundToInt(HornLength * 2 / SoundSpeed * (float)rate))];
            for (int k = 0; k < echoes.Length; k++) echoes[k] = new float[Mathf.Max(1, Mathf.RoundToInt(EchoMs[k] * (float)rate / 1000f))];
            smear = new float[Mathf.Max(1, Mathf.RoundToInt(SmearMs * (float)rate / 1000f))];
            // The per-sample factors are e^(−1/(time · rate)): about 0.99584 for attack and
            // 0.999826 for release at 48 kHz.
            squeezeAttack = System.Math.Exp(-1d / (SqueezeAttack * rate));
            squeezeRelease = System.Math.Exp(-1d / (SqueezeRelease * rate));
        }

        /// <summary>
        /// Builds every filter anew at rate r, which also zeroes its state; surface noise shares
        /// the playback band's 2600 Hz top.
        /// </summary>
        private void Reset(float r)
        {
            for (int c = 0; c < Ears; c++)
            {
                surfA[c] = Biquad.Low(Top, QLow, r);
                surfB[c] = Biquad.Low(Top, QHigh, r);
                hiss[c] = Biquad.Low(HissTop, QFlat, r);
            }
            captureLow = Biquad.High(CaptureLow, QFlat, r);
            hornPitch = Biquad.Peak(HornPitch, HornPitchQ, HornPitchDb, r);
            hornMode = Biquad.Peak(HornMode, HornModeQ, HornModeDb, r);
            captureTopA = Biquad.Low(CaptureTop, QLow, r);
            captureTopB = Biquad.Low(CaptureTop, QHigh, r);
            grainLow = Biquad.High(GrainLow, QFlat, r);
            grainTop = Biquad.Low(GrainTop, QFlat, r);
            lowCut = Biquad.High(Low, QFlat, r);
            honk = Biquad.Peak(HonkHz, HonkQ, HonkDb, r);
            topA = Biquad.Low(Top, QLow, r);
            topB = Biquad.Low(Top, QHigh, r);
            rumbleLow = Biquad.High(RumbleLow, QFlat, r);
            rumbleA = Biquad.Low(RumbleTop, QLow, r);
            rumbleB = Biquad.Low(RumbleTop, QHigh, r);
        }

        // The scale that brings noise run `through` a filter to `db`: the
        // filter's RMS over `n` samples of noise, at the output rate.
        private float Gain(float db, int n, System.Func<float, float> through)
        {
            Reset(AudioSettings.outputSampleRate); // the filters at the rate they will run at
            double sum = 0;
            for (int i = 0; i < n; i++) { var y = through(Noise()); sum += y * y; }
            var rms = (float)System.Math.Sqrt(sum / n);
            // For example, rumble at −34 dB targets 0.02 RMS; if the filtered noise measures 0.01,
            // the gain is 2. A zero reading gives 0, silencing that layer instead of dividing by
            // zero.
            return rms > 0f ? Mathf.Pow(10f, db / 20f) / rms : 0f;
        }

        /// <summary>
        /// A 25 Hz high-pass followed by a fourth-order 50 Hz low-pass keeps the noise to 25–50 Hz.
        /// </summary>
        private float Rumble(float x) => rumbleB.Run(rumbleA.Run(rumbleLow.Run(x)));

        // UnityEngine.Random belongs to the main thread: a xorshift32 of its
        // own for the audio thread, in [-1, 1).
        private float Noise()
        {
            seed ^= seed << 13;
            seed ^= seed >> 17;
            seed ^= seed << 5;
            // The cast reads the bits as a signed int in [−2³¹, 2³¹), and scaling by 2⁻³¹ maps
            // that range onto [−1, 1).
            return (int)seed * (1f / 2147483648f);
        }

        // Level bookkeeping over the first seconds of a take.
        private const float TellAfter = 6f;
        private long heard;             // samples this take has let out
        private double inSum, outSum;   // level in, level out
        private float playing;
        private bool told;

        /// <summary>
        /// Runs on the main thread, where isPlaying may be read, so the audio thread follows the
        /// source up to a frame late.
        /// </summary>
        private void Update()
        {
            // The audio thread works only while the source plays.
            live = source != null && source.isPlaying;
            // told latches after TellAfter seconds of live play; after that, Update only refreshes
            // live.
            if (!live || told) return;
            playing += Time.deltaTime;
            if (playing < TellAfter) return;
            told = true;
        }

        // Decibels of a mean square.
        private static double Db(double meanSquare) => 10 * System.Math.Log10(meanSquare + 1e-12);

        /// <summary>
        /// Clears live at once, so the filter stops without waiting for an Update.
        /// </summary>
        private void OnDisable() => live = false;

        private void OnAudioFilterRead(float[] data, int channels)
        {
            // Returning early leaves the block as it came; the channel bound matches the
            // per-channel filter arrays.
            if (!live || channels > Ears || channels < 1) return;

            double fc = Rpm / 60d; // wow runs once a turn, in cycles per second
            // A delay swinging by A · sin(2πft) shifts pitch by up to 2πf · A, so A = depth / 2πf.
            // At 160 rpm, f ≈ 2.667 Hz and A ≈ 0.000209 s, about 10 frames at 48 kHz; flutter
            // gives about half a frame.
            double wow = Wow / (System.Math.PI * 2 * fc), // depths turned into how far each moment is delayed
                   flutter = Flutter / (System.Math.PI * 2 * FlutterHz);

            // Data is interleaved, so i steps one frame, channels samples, at a time.
            for (int i = 0; i < data.Length; i += channels)
            {
                double t = sample / rate; // seconds into the take

                // Fold to mono: one disc, one needle.
                float m = 0f;
                for (int ch = 0; ch < channels; ch++) m += data[i + ch];
                m /= channels;

                // The capture: recording band, then the squeeze.
                var y = captureLow.Run(m);
                double peak = System.Math.Abs(y);
                // A one-pole follower: it moves toward a rising peak with the attack factor and
                // falls back with the release factor.
                squeeze = peak > squeeze // fast attack
                    ? squeezeAttack * squeeze + (1 - squeezeAttack) * peak
                    : squeezeRelease * squeeze + (1 - squeezeRelease) * peak; // slow release
                double thr = System.Math.Pow(10, SqueezeAt / 20);
                // Example: a level of 0.1 against the threshold 10^(−30/20) ≈ 0.0316 gives
                // 3.16^(−2/3) ≈ 0.46, and the 8 dB make-up (×2.51) brings the gain to about 1.17.
                double g = squeeze > thr ? System.Math.Pow(squeeze / thr, 1 / SqueezeRatio - 1) : 1; // ratio above threshold, unity below.
                y *= (float)(g * System.Math.Pow(10, SqueezeMakeUp / 20)); // make-up gain
                y = hornMode.Run(hornPitch.Run(y));

                // The horn's reflections, then the diaphragm's smear.
                float fb = 0;
                for (int e = 0; e < echoes.Length; e++)
                {
                    var line = echoes[e];
                    // Each line is a feedback comb: the new value is the input plus 0.55 of what
                    // was written there one lap earlier.
                    var next = y + EchoFeedback * line[echoAt[e]];
                    line[echoAt[e]] = next;
                    echoAt[e] = (echoAt[e] + 1) % line.Length;
                    fb += next;
                }
                fb /= echoes.Length;
                var smeared = smear[smearAt];
                var mic = fb + SmearGain * smeared;
                // A Schroeder allpass over SmearMs: mic feeds the line and wall is the output,
                // passing all frequencies at equal gain while smearing their timing.
                var wall = -SmearGain * mic + smeared;
                smear[smearAt] = mic;
                smearAt = (smearAt + 1) % smear.Length;
                // A comb at feedback 0.55 can peak at 1/(1 − 0.55) ≈ 2.2, so the wet part is
                // scaled by 0.45 before taking its 30 % share beside 70 % dry.
                y = y * (1 - EchoShare) + wall * (1 - EchoFeedback) * EchoShare;

                // Soft clip off centre, with the offset's own level taken back out.
                var bias = Clip * ClipBias;
                // With bias = 0.018 the output is bounded near +0.089 above and −0.163 below, and
                // small signals see a gain of about 1.92; the lopsided limits make the clip
                // asymmetric.
                y = Clip * (float)(System.Math.Tanh((y + bias) / Clip) - System.Math.Tanh(bias / Clip)) * ClipGain;

                // The pressing's grain: band-limited noise modulating the level.
                y *= 1 + Grain * grainTop.Run(grainLow.Run(Noise())) * grainGain;

                // The recording band's top edge.
                y = captureTopB.Run(captureTopA.Run(y));

                // Wow and flutter: a delay line read at a wavering distance.
                wowLine[wowAt] = lowCut.Run(y);
                // warp is the read distance in frames: at 48 kHz about 192, swinging about 10 with
                // wow and 0.5 with flutter.
                double warp = (WowAbout + wow * System.Math.Sin(System.Math.PI * 2 * fc * t)
                                 + flutter * System.Math.Sin(System.Math.PI * 2 * FlutterHz * t)) * rate;
                // delayed turns negative whenever wowAt is below warp, and the double modulo on
                // the reads folds it back. For example, wowAt 50 with warp 192.3 gives lo = −143
                // and slot 437 of 580.
                double delayed = wowAt - warp; // how far behind its moment of playing this sound is played
                int length = wowLine.Length;   // read between samples at the delayed position
                var lo = (int)System.Math.Floor(delayed);
                var f = (float)(delayed - lo);
                // Linear interpolation between the two frames that straddle the delayed position,
                // weighted by the fraction f.
                var wobbled = wowLine[((lo % length) + length) % length] * (1 - f) + wowLine[(((lo + 1) % length) + length) % length] * f;
                wowAt = (wowAt + 1) % length;

                // A feedback comb over the horn's round trip, returning 0.25 of each lap.
                var resonance = wobbled + HornFeedback * horn[hornAt];
                horn[hornAt] = resonance;
                hornAt = (hornAt + 1) % horn.Length;
                y = honk.Run(resonance);
                y = (float)System.Math.Tanh(Drive * y) / Drive;  // saturation, peaking at 1/Drive
                // The playback band's 350 Hz low edge is applied before the wow line, and its 2600
                // Hz top here, after the saturation.
                y = topB.Run(topA.Run(y));

                // Rumble and clicks are computed once per frame and shared by every channel, while
                // surface noise and hiss differ per channel.
                var r = Rumble(Noise()) * rumbleGain;
                int turn = (int)(sample % turnLength); // sample's position under the needle of a turning record
                for (int k = 0; k < turnAt.Length; k++)
                    // A click at each of the turn's marks, skipped now and then.
                    if (turn == turnAt[k] && (Noise() + 1f) * .5f >= TurnMiss)
                    {
                        // Loudness is TurnLoud scaled by a random factor in [0.7, 1.3), with a
                        // random sign; a mark click replaces any click still decaying.
                        click = TurnLoud[k] * (.7f + .3f * (Noise() + 1f)) * (Noise() < 0f ? -1f : 1f);
                        // (Noise + 1) · 1.5 lies in [0, 3), so its integer part is 0 to 2.
                        clickLeft = 1 + (int)((Noise() + 1f) * 1.5f); // one to three samples
                    }
                // A click decays by 0.6 each frame, for example 0.1, 0.06, 0.036; random clicks
                // start only when none is sounding.
                if (clickLeft > 0) { r += click; click *= ClickTail; clickLeft--; }
                else if ((Noise() + 1f) * .5f < clickChance)
                {
                    var a = Mathf.Log(ClickLeast); // a loudness spread evenly
                    var b = Mathf.Log(ClickMost);  // on a log scale
                    // This is exp of a uniform point between ln 0.02 and ln 0.1, so every equal
                    // ratio of loudness is equally likely.
                    click = Mathf.Exp(a + (b - a) * (Noise() + 1f) * .5f) * (Noise() < 0f ? -1f : 1f);
                    clickLeft = 1 + (int)((Noise() + 1f) * 1.5f); // one to three samples
                }

                for (int ch = 0; ch < channels; ch++)
                {
                    // The take over surface noise, hiss and rumble, each channel its own noise.
                    var mixed = y
                              + surfB[ch].Run(surfA[ch].Run(Noise())) * surfaceGain
                              + hiss[ch].Run(Noise()) * hissGain
                              + r;
                    if (!told) { inSum += data[i + ch] * data[i + ch]; outSum += mixed * mixed; } // before the write below
                    data[i + ch] = mixed;
                }
                sample++;
            }
            if (!told) System.Threading.Interlocked.Add(ref heard, data.Length);
        }

        // Direct-form II transposed biquad, coefficients from the Audio EQ
        // Cookbook at the output rate.
        private struct Biquad
        {
            /// <summary>
            /// z1 and z2 are the filter's memory; assigning a fresh Biquad clears them.
            /// </summary>
            private float b0, b1, b2, a1, a2, z1, z2;

            public static Biquad Low(float f, float q, float rate) => Make(f, q, rate, false);
            public static Biquad High(float f, float q, float rate) => Make(f, q, rate, true);

            // The cookbook's peaking EQ: `db` at `f`, unity away from it.
            public static Biquad Peak(float f, float q, float db, float rate)
            {
                var w = 2 * System.Math.PI * f / rate;
                var cos = (float)System.Math.Cos(w);
                var alpha = (float)(System.Math.Sin(w) / (2 * q));
                // da is A · α with A = 10^(db/40): for 9 dB, A ≈ 1.679. Then a0 = 1 + α/A, and a2
                // uses 1 − α/A.
                var da = (float)System.Math.Pow(10, db / 40) * alpha;
                var a0 = 1 + alpha / (float)System.Math.Pow(10, db / 40);
                return new Biquad
                {
                    b0 = (1 + da) / a0, b1 = -2 * cos / a0, b2 = (1 - da) / a0,
                    a1 = -2 * cos / a0, a2 = (1 - alpha / (float)System.Math.Pow(10, db / 40)) / a0,
                };
            }

            private static Biquad Make(float f, float q, float rate, bool high)
            {
                // The cookbook's low-pass and high-pass differ only in b0, b1 and b2; a1 and a2
                // are shared.
                var w = 2 * System.Math.PI * f / rate;
                var cos = (float)System.Math.Cos(w);
                var a = (float)(System.Math.Sin(w) / (2 * q));
                var scale = 1 + a;                 // normalized by a₀ = 1 + α
                var fwd = (high ? 1 + cos : 1 - cos) / 2;
                return new Biquad
                {
                    b0 = fwd / scale,
                    b1 = (high ? -(1 + cos) : 1 - cos) / scale,
                    b2 = fwd / scale,
                    a1 = -2 * cos / scale,
                    a2 = (1 - a) / scale,
                };
            }

            /// <summary>
            /// One sample in, one out: the output is b0·x plus the stored state, and both states
            /// are updated for the next call.
            /// </summary>
            public float Run(float x)
            {
                float y = b0 * x + z1;
                z1 = b1 * x - a1 * y + z2;
                z2 = b2 * x - a2 * y;
                return y;
            }
        }
    }
}
