using System;
using CocosSharp;

namespace AllGames_Together.Cocos
{
    internal static class CocosHelper
    {
        /// <summary>
        /// Play a specific effect sound, if sound was activated by the user, and vibrate, if the vibration was activated by the user 
        /// </summary>
        /// <param name="effect">Effect to play</param>
        /// <param name="gameActivty">Gameactivity for vibrating</param>
        /// <param name="allowVibrate">Flag if the current media effect allows vibration at all</param>
        internal static void PlayEffect(SoundEffect effect, Interfaces.IGameActivty gameActivty, bool allowVibrate=true)
        {
            // Sound and vibration are decided independently from the user's settings; the effect
            // name is the enum member name.
            if (Models.User.Current.Sound)
                CCAudioEngine.SharedEngine.PlayEffect(effect.ToString(), false);
            if(Models.User.Current.Vibrate && allowVibrate)
                gameActivty.Vibrate();
        }

        internal static void PreloadSoundEffects()
        {
            // Loads every SoundEffect member by its name, so each enum name needs a matching audio
            // asset.
            foreach (var sound in Enum.GetValues(typeof(SoundEffect)))
            {
                CCAudioEngine.SharedEngine.PreloadEffect(sound.ToString());
            }
        }

        internal static void UnloadSoundEffects()
        {
            foreach (var sound in Enum.GetValues(typeof(SoundEffect)))
            {
                CCAudioEngine.SharedEngine.UnloadEffect(sound.ToString());
            }
        }
    }
}
