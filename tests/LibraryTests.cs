/*
 * Checks the model registration, the two model containers and the two text validators without
 * loading any scene. One test registers a model into a container builder and watches the callback
 * fire only at Build. One checks that the runtime container copies the list it is given and that
 * the shared container caches per requested type. One types characters through the digit and phone
 * validators and records the text and caret after each.
 */
using System;
using System.Collections.Generic;
using Game;
using TMPro;
using VContainer;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The library parts: the game models in src/Game with the VContainer stand-in, and the TMP
    /// input validators.
    /// </summary>
    public class LibraryTests
    {
        public interface ICounter : IGameModel
        {
        }

        [GameModel("Match", "Menu")]
        public sealed class Counter : GameModel<Counter, ICounter>, ICounter
        {
        }

        [Fact]
        public void ModelIsRegisteredOnlyAsItsInterfaceAndReportedOnceTheContainerIsBuilt()
        {
            var builder = new ContainerBuilder();
            var reported = new List<IGameModel>();
            // Register takes the builder and a callback, and the callback gets the instance only
            // once Build runs, so the list is still empty here.
            new Counter().Register(builder, reported.Add);
            Assert.Empty(reported);

            IObjectResolver resolver = builder.Build();

            Assert.Same(Assert.Single(reported), resolver.Resolve<ICounter>());
            // Only the interface is bound, so asking for the concrete class throws.
            Assert.Throws<InvalidOperationException>(() => resolver.Resolve<Counter>());
            Assert.Equal(new[] { "Match", "Menu" }, ((GameModelAttribute)Attribute.GetCustomAttribute(typeof(Counter), typeof(GameModelAttribute))).ScopeNames);
        }

        [Fact]
        public void RuntimeContainerReplacesItsListAndSharedContainerKeepsOneModelPerRequestedType()
        {
            var runtime = new RuntimeModelsContainer();
            var first = new Counter();
            runtime.SetModels(new List<IGameModel> { new Counter(), new Counter() });
            var given = new List<IGameModel> { first };
            // SetModels copies the given list: the later Add leaves first as the only model, and
            // the two earlier counters are gone.
            runtime.SetModels(given);
            given.Add(new Counter());
            Assert.Same(first, Assert.Single(runtime.Models));

            var shared = new SharedGameModelsContainer();
            int created = 0;
            Counter byClass = shared.GetOrCreate(() => { created++; return new Counter(); });
            Assert.Same(byClass, shared.GetOrCreate(() => { created++; return new Counter(); }));
            // The cache is keyed by the requested type, so the interface request builds a second
            // instance, while the repeat by class ran no factory, giving a count of 2.
            ICounter byInterface = shared.GetOrCreate<ICounter>(() => { created++; return new Counter(); });
            Assert.NotSame(byClass, byInterface);
            Assert.Equal(2, created);
        }

        [Fact]
        public void DigitValidatorAppendsDigitsOnlyAndPhoneValidatorFormatsAsTyped()
        {
            var digits = new TMP_DigitValidator();
            string text = "12";
            int pos = 0;
            Assert.Equal((char)0, digits.Validate(ref text, ref pos, 'a'));
            // A letter returns zero and leaves the text alone; a digit is appended at the end even
            // with the caret at 0, and the caret moves only by one, to 1.
            Assert.Equal('3', digits.Validate(ref text, ref pos, '3'));
            Assert.Equal(("123", 1), (text, pos));

            var phone = new TMP_PhoneNumberValidator();
            text = string.Empty;
            pos = 0;
            var steps = new List<string>();
            foreach (char ch in "55512345678")
            {
                phone.Validate(ref text, ref pos, ch);
                steps.Add(text + "|" + pos);
            }

            // The third digit closes the area code with ") " and moves the caret to 6, the sixth
            // adds "-" with the caret at 10, and the eleventh digit is dropped once all 14
            // characters are filled.
            Assert.Equal(new[]
            {
                "(5|2", "(55|3", "(555) |6", "(555) 1|7", "(555) 12|8", "(555) 123-|10", "(555) 123-4|11",
                "(555) 123-45|12", "(555) 123-456|13", "(555) 123-4567|14", "(555) 123-4567|14"
            }, steps);
            Assert.Equal((char)0, phone.Validate(ref text, ref pos, 'x'));
            Assert.Equal(("(555) 123-4567", 14), (text, pos));

            // Typed after the ") " was deleted, the digit brings it back.
            text = "(555";
            Assert.Equal('1', phone.Validate(ref text, ref pos, '1'));
            Assert.Equal(("(555) 1", 7), (text, pos));
        }
    }
}
