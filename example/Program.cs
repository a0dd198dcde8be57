/*
 * Exercises the Oblenia attributes from a console entry point. Main subscribes to Player's change
 * events and sets Health and Name. It then changes Score's statics and does Unity's part at play
 * start: it searches the assembly by reflection for [RuntimeInitializeOnLoadMethod] methods and
 * invokes each one, which returns those statics to their initializers. Last it reads Weapon's
 * inspector-only damage.
 */
using System;
using System.Linq;
using System.Reflection;
using Oblenia.Generators;
using Oblenia.Utils;
using UnityEngine;

namespace Example.Game
{
    public partial class Player
    {
        [ObservableProperty(false)] private int health = 100;
        [ObservableProperty(true)] private string name;

        /// <summary>
        /// Name's setter is private for [ObservableProperty(true)], so a rename from another class
        /// has to go through this method.
        /// </summary>
        public void Rename(string newName) => Name = newName;
    }

    [Reload]
    public partial class Score
    {
        public static int total = 10;
        public static string lastPlayer;
        public static readonly int limit = 99;
    }

    public class Weapon
    {
        [InspectorOnly, SerializeField] private int damage = 5;

        public int Damage => damage;

        private void Reset()
        {
            damage = 5;
        }
    }

    public static class Program
    {
        public static void Main()
        {
            var player = new Player();
            player.OnHealthChanged += value => Console.WriteLine($"OnHealthChanged: {value}");
            player.OnNameChanged += value => Console.WriteLine($"OnNameChanged: {value}");
            player.Health = 90;
            // The same value again raises no OnHealthChanged line, so 90 prints once and 75 prints
            // once.
            player.Health = 90;
            player.Health = 75;
            player.Rename("Ada");

            Score.total = 42;
            Score.lastPlayer = "Ada";
            Console.WriteLine($"Changed: total = {Score.total}, lastPlayer = {Score.lastPlayer ?? "null"}");
            // Unity's part at play start: every [RuntimeInitializeOnLoadMethod] method is called.
            foreach (MethodInfo method in typeof(Program).Assembly.GetTypes()
                .SelectMany(type => type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                .Where(method => method.IsDefined(typeof(RuntimeInitializeOnLoadMethodAttribute))))
                method.Invoke(null, null);
            // Prints total = 10 and lastPlayer = null, the values from the field initializers.
            Console.WriteLine($"After play start: total = {Score.total}, lastPlayer = {Score.lastPlayer ?? "null"}");

            Console.WriteLine($"Weapon damage: {new Weapon().Damage}");
        }
    }
}
