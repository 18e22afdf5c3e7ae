/*
 * Tests ResourceService culture switching, checking the single change notification and the strings
 * then read from Resources, the exception on an unknown culture name, and how RelayCommand handles
 * CanExecute with and without a predicate.
 */
using System.Collections.Generic;
using System.Globalization;
using Resource.Utility;
using Xunit;

namespace TimeConfigTool.Tests
{
    public class ResourceTests
    {
        [Fact]
        public void ChangeCulture_WithDefaultLanguage_NotifiesAndReadsResx()
        {
            var service = new ResourceService();
            var raised = new List<string>();
            service.PropertyChanged += (sender, e) => raised.Add(e.PropertyName);

            // Uses the configured default language, which the assertions below expect to be ja-JP.
            service.ChangeCulture(Resource.Properties.Settings.Default.Language);

            // Exactly one notification, named "Resources", is expected; a second one or a
            // different name fails.
            Assert.Equal(new[] { "Resources" }, raised);
            Assert.Equal("ja-JP", Resource.Properties.Resources.Culture.Name);
            // The expected strings use full-width and Japanese characters, so they are read from
            // the ja-JP resources.
            Assert.Equal("ＯＫ", Resource.Properties.Resources.Btn_Ok);
            Assert.Equal("終了しますが、よろしいですか？", Resource.Properties.Resources.CloseCheck);
        }

        [Fact]
        public void ChangeCulture_UnknownName_ThrowsAndRaisesNothing()
        {
            var service = new ResourceService();
            var raised = new List<string>();
            service.PropertyChanged += (sender, e) => raised.Add(e.PropertyName);

            // ThrowsAny also accepts types derived from CultureNotFoundException; the empty list
            // shows the failure happens before any notification.
            Assert.ThrowsAny<CultureNotFoundException>(() => service.ChangeCulture("no such culture"));
            Assert.Empty(raised);
        }

        [Fact]
        public void RelayCommand_CanExecuteFollowsPredicate_ExecuteRunsAction()
        {
            int runs = 0;
            bool allowed = false;
            // With no predicate the command always reports executable.
            var always = new RelayCommand(() => runs++);
            var guarded = new RelayCommand(() => runs++, () => allowed);

            Assert.True(always.CanExecute(null));
            Assert.False(guarded.CanExecute(null));
            // The predicate is re-evaluated on each CanExecute call, so the change of the captured
            // variable is seen.
            allowed = true;
            Assert.True(guarded.CanExecute(null));

            // Only the unguarded command runs, so the count is 1.
            always.Execute(null);
            Assert.Equal(1, runs);
        }
    }
}
