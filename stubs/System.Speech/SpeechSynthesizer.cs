// Stand-in for the Windows speech synthesizer (System.Speech), which Mono lacks: it carries the public key of the
// framework assembly so that the cashier's reference binds to it in the tests; nothing is spoken.
namespace System.Speech.Synthesis
{
    public class SpeechSynthesizer
    {
        public int Volume { get; set; }

        public void SpeakAsync(string textToSpeak) { }
    }
}
