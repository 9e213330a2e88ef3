/*
 * Holds one Random instance, created with its default seed in the constructor.
 */
using System;

namespace AllGamesLib.Services
{
    public class RandomService
    {
        private Random _random;

        public RandomService()
        {
            _random = new Random();
        }
    }
}
