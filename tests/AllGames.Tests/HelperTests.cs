using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using AllGames_Together.Helpers;
using AllGames_Together.ViewModels;
using Stubs;
using Xamarin.Forms;
using Xunit;

namespace AllGames.Tests
{
    public class HelperTests
    {
        /// <summary>
        /// Init does its work only once per process, so every test class may call it.
        /// </summary>
        public HelperTests() => PhonePlatform.Init();

        /// <summary>
        /// A count of one reads "A" or "An" and larger counts are written out; 30 days already
        /// count as a month and 365 as a year.
        /// </summary>
        [Theory]
        [InlineData(10, "Couple of seconds ago")]
        [InlineData(60, "A minute ago")]
        [InlineData(5 * 60, "5 minutes ago")]
        [InlineData(3600, "An hour ago")]
        [InlineData(5 * 3600, "5 hours ago")]
        [InlineData(86400, "A day ago")]
        [InlineData(5 * 86400, "5 days ago")]
        [InlineData(30 * 86400, "A month ago")]
        [InlineData(90 * 86400, "3 months ago")]
        [InlineData(365 * 86400, "A year ago")]
        [InlineData(730 * 86400, "2 years ago")]
        public void TimeToStringNamesTheRoundedSpan(int secondsAgo, string text)
        {
            Assert.Equal(text, Helper.TimeToString(DateTimeOffset.UtcNow.AddSeconds(-secondsAgo)));
        }

        [Fact]
        public void CalculateMd5HashGivesUpperCaseHex()
        {
            // The expected text is the MD5 digest of "abc" in upper-case hexadecimal.
            Assert.Equal("900150983CD24FB0D6963F7D28E17F72", Helper.CalculateMd5Hash("abc"));
        }

        [Fact]
        public void ValidateJsonAcceptsAnObjectOnly()
        {
            Assert.True(Helper.ValidateJSON("{\"a\":1}"));
            Assert.False(Helper.ValidateJSON("{\"a\":"));
            // Well-formed JSON that is an array is still rejected.
            Assert.False(Helper.ValidateJSON("[1]"));
        }

        [Fact]
        public async Task WaitsEndByTimeCancellationOrEvent()
        {
            // Every open-ended wait below is bounded by WaitAsync, so a wait that never ends fails
            // the test with a timeout instead of hanging it.
            var limit = TimeSpan.FromSeconds(5);
            var watch = Stopwatch.StartNew();
            await Helper.Wait(100);
            // Allows up to 10 ms under the requested delay.
            Assert.True(watch.ElapsedMilliseconds >= 90);
            await Assert.ThrowsAnyAsync<OperationCanceledException>(() => Helper.Wait(new CancellationTokenSource(50).Token).WaitAsync(limit));

            var e = new AutoResetEventAsync();
            var waiting = Helper.Wait(e);
            await Task.Delay(50);
            // After 50 ms without a Set, the wait must still be pending.
            Assert.False(waiting.IsCompleted);
            e.Set();
            await waiting.WaitAsync(limit);

            // A wait on the event with a 50 ms limit ends in cancellation when nothing sets the
            // event.
            await Assert.ThrowsAnyAsync<OperationCanceledException>(() => Helper.Wait(e, 50).WaitAsync(limit));
            e.Set(); // no waiter left: releases the next wait
            await Helper.Wait(e).WaitAsync(limit);
        }

        [Fact]
        public async Task BeginInvokeOnMainThreadAsyncRunsTheActionAndPassesItsException()
        {
            bool ran = false;
            await Helper.BeginInvokeOnMainThreadAsync(() => ran = true);
            Assert.True(ran);
            await Assert.ThrowsAsync<InvalidOperationException>(() => Helper.BeginInvokeOnMainThreadAsync(() => throw new InvalidOperationException()));
        }

        [Fact]
        public void ShowToastShowsTheMessageButNotAnEmptyOne()
        {
            Helper.ShowToast("one");
            Helper.ShowToast("two", 500);
            Helper.ShowToast("");
            // The empty toast is dropped, so the last toast shown is still "two".
            Assert.Equal("two", Acr.UserDialogs.UserDialogs.Instance.LastToast);
        }

        [Fact]
        public void CreateExceptionTellsWhereItWasMade()
        {
            var inner = new Exception();
            var e = DebugHelper.CreateException("boom", inner);
            Assert.Same(inner, e.InnerException);
            // The message is the text, followed by the calling file, member and line, each on its
            // own line.
            Assert.StartsWith("boom\nFile:", e.Message);
            Assert.Contains("HelperTests.cs\nMember: CreateExceptionTellsWhereItWasMade\nLine: ", e.Message);
        }

        [Fact]
        public void ViewModelKeepsNavigationAndSetsStatusBarColourOnAppearing()
        {
            var vm = new ViewModel();
            // DispatchProxy gives an INavigation whose every call returns null, which is enough
            // for Init to store.
            var nav = DispatchProxy.Create<INavigation, Nav>();
            vm.Init(nav, null);
            Assert.Same(nav, vm.Nav);
            vm.SendAppearing();
            // PhonePlatform.Init registered PhonePlatform.StatusBar as ISetStatusBarColor, so the
            // view model's colour lands there on appearing.
            Assert.Equal("#123456", PhonePlatform.StatusBar.Color);
        }

        private class ViewModel : BaseViewModel
        {
            internal INavigation Nav => Navigation;

            public override string GetStatusBarColor() => "#123456";
        }

        public class Nav : DispatchProxy
        {
            protected override object Invoke(MethodInfo targetMethod, object[] args) => null;
        }
    }
}
