/*
 * Checks that LoginModel's CanConfirm follows whether ActivationKey is empty, and that setting an
 * unchanged key raises no notification.
 */
using System.Collections.Generic;
using Norsalor.Common.Model;
using Xunit;

namespace Norsalor.Tests
{
    public class ModelTests
    {
        [Fact]
        public void ActivationKeyDrivesCanConfirmAndNotifiesOnce()
        {
            var model = new LoginModel();
            var changed = new List<string>();
            model.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            model.ActivationKey = "key";
            Assert.True(model.CanConfirm);
            model.ActivationKey = "key";
            model.ActivationKey = "";
            Assert.False(model.CanConfirm);

            // Each real change raises ActivationKey and then CanConfirm; the repeated "key" adds
            // nothing to the list.
            Assert.Equal(new[] { "ActivationKey", "CanConfirm", "ActivationKey", "CanConfirm" }, changed);
        }
    }
}
