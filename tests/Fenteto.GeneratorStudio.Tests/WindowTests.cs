using System.Reflection;
using System.Windows.Forms;
using Fenteto.GeneratorStudio.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Fenteto.GeneratorStudio.Tests
{
    /// <summary>
    /// The windows as the program opens them, with no database behind them.
    /// </summary>
    public class WindowTests
    {
        internal static T Field<T>(object owner, string name)
        {
            return (T) owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
        }

        [Fact]
        public void MainWindowOpensWithItsProjectTreeEmptyAndDisabled()
        {
            using (MainForm form = new MainForm(string.Empty))
            {
                form.Show();
                Application.DoEvents();

                TreeView tree = Field<TreeView>(form, "projectTreeView");
                Assert.False(tree.Enabled);
                Assert.Equal("Project", tree.Nodes[0].Text);
                Assert.Empty(tree.Nodes[0].Nodes);
                Assert.Equal(new[] { "&File", "Refresh", "Generate", "&Help" },
                    new[] { form.MainMenuStrip.Items[0].Text, form.MainMenuStrip.Items[1].Text, form.MainMenuStrip.Items[2].Text, form.MainMenuStrip.Items[3].Text });
                Assert.Equal("Ready.", Field<ToolStripStatusLabel>(form, "statusToolStripLabel").Text);
                Assert.True(form.Saved);
            }
        }

        [Fact]
        public void AboutBoxOpensWithItsTwoPictures()
        {
            using (AboutForm form = new AboutForm())
            {
                form.Show();
                Application.DoEvents();

                Assert.NotNull(Field<PictureBox>(form, "pictureBox1").Image);
                Assert.NotNull(Field<PictureBox>(form, "pictureBox2").Image);
            }
        }
    }
}
