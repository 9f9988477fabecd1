/*
 * Runs a console tour of two library areas. It registers a ScoreModel with a VContainer builder,
 * resolves it through its interface, and tries to resolve it through its class. It then fills a
 * runtime models container twice, asks a shared container for the same model twice, and reads the
 * scope names from the model's attribute. Last, it types strings into two TMP validators one
 * character at a time.
 */
using System;
using System.Collections.Generic;
using Game;
using TMPro;
using VContainer;

namespace LibraryExample
{
    /// <summary>
    /// A short tour of the two library parts: the game models with the container, and the TMP input validators.
    /// </summary>
    public static class Program
    {
        public interface IScoreModel
        {
            int Score { get; set; }
        }

        [GameModel("Match", "Menu")]
        public sealed class ScoreModel : GameModel<ScoreModel, IScoreModel>, IScoreModel
        {
            public int Score { get; set; }
        }

        public static void Main()
        {
            var builder = new ContainerBuilder();
            // Register receives the builder and a callback; the callback here prints the type name
            // of the model it is given.
            new ScoreModel().Register(builder, model => Console.WriteLine("registered: " + model.GetType().Name));
            IObjectResolver resolver = builder.Build();
            IScoreModel score = resolver.Resolve<IScoreModel>();
            score.Score = 42;
            // Prints true only if the second resolve sees the 42 written through the first.
            Console.WriteLine("resolved as interface, same instance: " + (resolver.Resolve<IScoreModel>().Score == 42));
            try
            {
                // If resolving by the concrete class throws InvalidOperationException, the catch
                // below prints its message.
                resolver.Resolve<ScoreModel>();
            }
            catch (InvalidOperationException e)
            {
                Console.WriteLine("resolved as class: " + e.Message);
            }

            var runtime = new RuntimeModelsContainer();
            runtime.SetModels(new List<IGameModel> { (IGameModel)score });
            // The printed count is 2 if this second call replaced the first list, and 3 if it
            // added to it.
            runtime.SetModels(new List<IGameModel> { new ScoreModel(), new ScoreModel() });
            Console.WriteLine("runtime models after replace: " + runtime.Models.Count);

            var shared = new SharedGameModelsContainer();
            ScoreModel first = shared.GetOrCreate(() => new ScoreModel());
            // Prints true when the second call returns the cached object instead of using its
            // factory.
            ScoreModel second = shared.GetOrCreate(() => new ScoreModel());
            Console.WriteLine("shared model created once: " + ReferenceEquals(first, second));

            var attribute = (GameModelAttribute)Attribute.GetCustomAttribute(typeof(ScoreModel), typeof(GameModelAttribute));
            Console.WriteLine("scopes: " + string.Join(", ", attribute.ScopeNames));

            Console.WriteLine("digits: " + TypeInto(new TMP_DigitValidator(), "a1b2"));
            Console.WriteLine("phone: " + TypeInto(new TMP_PhoneNumberValidator(), "5551234567x"));
        }

        private static string TypeInto(TMP_InputValidator validator, string typed)
        {
            string text = string.Empty;
            int pos = 0;
            foreach (char ch in typed)
            {
                // A return of char 0 means the character was rejected. The validator can change
                // text and pos through the refs, so the caret follows each accepted character.
                bool accepted = validator.Validate(ref text, ref pos, ch) != (char)0;
                Console.WriteLine($"  '{ch}' {(accepted ? "accepted" : "rejected")}: text \"{text}\", caret {pos}");
            }

            return text;
        }
    }
}
