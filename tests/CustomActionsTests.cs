using CustomAction;
using Microsoft.Deployment.WindowsInstaller;
using NUnit.Framework;

namespace Tests
{
    public class CustomActionsTests
    {
        [Test]
        public void CheckPasswrodCharacter_judges_length_and_characters()
        {
            var session = new Session();
            session["USERPASSWORD"] = "abc";
            CustomActions.CheckPasswrodCharacter(session);
            Assert.AreEqual("TRUE", session["IS_PASSWORD_CHARACTER_RIGHT"]);
            Assert.AreEqual("FALSE", session["IS_PASSWORD_CHARACTER_OVER_4_CHARACTER"]);
        }
    }
}
