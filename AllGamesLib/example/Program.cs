// The library at work on chosen input: AddSorted, BoolToGridLengthConverter, TranslateExtension
// and ImageSourceConverter, with the phone platform's stand-in set up first.
using System;
using System.Collections.ObjectModel;
using System.Threading;
using AllGamesLib.Extensions;
using AllGamesLib.MarkupExtensions;
using Xamarin.Forms;

Stubs.PhonePlatform.Init();

var ascending = new ObservableCollection<int> { 1, 4, 7 };
// The input is already in ascending order here, and in descending order below, where inverted:
// true is passed.
ascending.AddSorted(5);
var descending = new ObservableCollection<int> { 9, 6, 2 };
descending.AddSorted(5, inverted: true);
Console.WriteLine($"AddSorted 5 into [1,4,7]: [{string.Join(",", ascending)}]");
Console.WriteLine($"AddSorted 5 into [9,6,2] inverted: [{string.Join(",", descending)}]");

var grid = new BoolToGridLengthConverter();
Console.WriteLine($"BoolToGridLengthConverter true: {grid.Convert(true, typeof(GridLength), null, null)}, false: {grid.Convert(false, typeof(GridLength), null, null)}");

// Tries a known key, a name that is no key, and null, which prints as "(no text)" while
// ProvideValue still receives null.
foreach (var text in new[] { "Chess", "NoSuchKey", null })
    Console.WriteLine($"TranslateExtension {text ?? "(no text)"}: \"{new TranslateExtension { Text = text }.ProvideValue(null)}\"");

// The cast throws InvalidCastException if Convert returns another kind of image source.
var source = (StreamImageSource)new AllGamesLib.MarkupExtensions.ImageSourceConverter().Convert("Chess.png", typeof(ImageSource), null, null);
// The stream is disposed once its length is printed.
using (var stream = await source.Stream(CancellationToken.None))
    Console.WriteLine($"ImageSourceConverter Chess.png: a stream of {stream.Length} bytes");
