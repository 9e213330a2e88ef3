using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using AllGamesLib.Extensions;
using AllGamesLib.MarkupExtensions;
using Stubs;
using Xamarin.Forms;
using Xunit;

namespace AllGames.Tests
{
    public class LibraryTests
    {
        public LibraryTests() => PhonePlatform.Init();

        [Fact]
        public void AddSortedInsertsInOrder()
        {
            // AddSorted keeps ascending order by default, descending with inverted, and the
            // comparer's order when one is given. The final call on a null collection has no
            // assert: the test only needs it not to throw.
            var up = new ObservableCollection<int> { 1, 4, 7 };
            up.AddSorted(5);
            Assert.Equal(new[] { 1, 4, 5, 7 }, up);

            var down = new ObservableCollection<int> { 9, 6, 2 };
            down.AddSorted(5, inverted: true);
            Assert.Equal(new[] { 9, 6, 5, 2 }, down);

            var byComparer = new ObservableCollection<int> { 9, 6, 2 };
            byComparer.AddSorted(5, specialComparer: Comparer<int>.Create((a, b) => b.CompareTo(a)));
            Assert.Equal(new[] { 9, 6, 5, 2 }, byComparer);

            ((ObservableCollection<int>)null).AddSorted(5);
        }

        [Fact]
        public void BoolToGridLengthGivesAutoOrZero()
        {
            var converter = new BoolToGridLengthConverter();
            // True gives an automatic size, false a fixed size of zero.
            Assert.Equal(GridLength.Auto, converter.Convert(true, null, null, null));
            Assert.Equal(new GridLength(0, GridUnitType.Absolute), converter.Convert(false, null, null, null));
        }

        [Fact]
        public void TranslateGivesTheTextTheKeyOrEmpty()
        {
            // A known key gives its text, an unknown key comes back unchanged, and no key gives
            // the empty string.
            Assert.Equal("Chess", new TranslateExtension { Text = "Chess" }.ProvideValue(null));
            Assert.Equal("NoSuchKey", new TranslateExtension { Text = "NoSuchKey" }.ProvideValue(null));
            Assert.Equal("", new TranslateExtension().ProvideValue(null));
        }

        [Fact]
        public async Task ImageSourceConverterOpensTheEmbeddedImage()
        {
            var converter = new AllGamesLib.MarkupExtensions.ImageSourceConverter();
            // A known image name gives a stream source with content, an unknown name gives a
            // source whose stream is null, and a non-string value gives no source at all.
            using (var stream = await Open(converter.Convert("Chess.png", null, null, null)))
                Assert.True(stream.Length > 0);
            Assert.Null(await Open(converter.Convert("None.png", null, null, null)));
            Assert.Null(converter.Convert(1, null, null, null));
        }

        /// <summary>
        /// Fails unless the value is a StreamImageSource, then opens its stream.
        /// </summary>
        private static Task<Stream> Open(object source) =>
            Assert.IsType<StreamImageSource>(source).Stream(CancellationToken.None);
    }
}
