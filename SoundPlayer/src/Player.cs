/*
 * Loads a MIDI background track and a set of WAV clips, then plays the matching clip for each game
 * event through one method per event. InitSound must run before any play method, since it fills
 * every sound field and hands the window to SoundEffect.Init first. Passing a level, dying and
 * ending all play the same end.wav clip.
 */
using Engine2D;
using System.Windows.Forms;

namespace SoundPlayer
{
    public class Player
    {
        private SoundEffect elecSound;
        private SoundEffect endSound;
        private SoundEffect exp1Sound;
        private SoundEffect exp2Sound;
        private SoundEffect flystarSound;
        private SoundEffect itemboomSound;
        private SoundEffect selSound;
        private SoundEffect startSound;
        private SoundEffect timenotifySound;
        private MidEffect bgSound;
        private Control window;

        public Player(){}
        public Player(Control window)
        {
           this.window = window;            
        }
        public void InitSound()
        {
            // Called before any clip is created, so the window is handed over ahead of the clips
            // that follow.
            SoundEffect.Init(window);
            // The MIDI path is built from the executable's folder, while the WAV paths below are
            // passed as relative strings.
            bgSound = new MidEffect(Application.StartupPath + "\\Music\\bg.mid");
            elecSound = new SoundEffect("Sound\\elec.wav");
            endSound = new SoundEffect("Sound\\end.wav");
            exp1Sound = new SoundEffect("Sound\\start.wav");
            exp2Sound = new SoundEffect("Sound\\start.wav");
            flystarSound = new SoundEffect("Sound\\start.wav");
            itemboomSound = new SoundEffect("Sound\\start.wav");
            selSound = new SoundEffect("Sound\\sel.wav");
            startSound = new SoundEffect("Sound\\start.wav");
            timenotifySound = new SoundEffect("Sound\\timenotify.wav");
        }
        public void PlayBgSound()
        {
            bgSound.MidPlay();
        }
        
        public void PlayLinkedSound()
        {
            elecSound.Play();
        }
        public void PlayPassedSound()
        {
            endSound.Play();
        }
        /// <summary>
        /// Plays the same endSound clip as PlayPassedSound and PlayEndSound.
        /// </summary>
        public void PlayDeadedSound()
        {
            endSound.Play();
        }
        public void PlayEndSound()
        {
            endSound.Play();
        }
        public void PlayStartSound()
        {
            startSound.Play();
        }
        public void PlaySelectedSound()
        {
            selSound.Play();
        }
        public void TimenotifySound()
        {
            timenotifySound.Play();
        }
    }

}
