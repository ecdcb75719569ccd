/*
 * Compiles a map file written into a temporary folder and checks the saved BSP file, the messages
 * raised, cancellation and entity updates. Every message goes through OnMessageReceived into
 * _messages, so each test can assert on the whole sequence after Compile returns.
 */
using System;
using System.Collections.Generic;
using System.IO;
using taltaTro.Hurricane.InterOp.Wrapper;
using taltaTro.Hurricane.InterOp.Wrapper.Enums;
using taltaTro.Hurricane.InterOp.Wrapper.EventArgs;
using taltaTro.Hurricane.InterOp.Wrapper.Structs;
using Xunit;

namespace taltaTro.Hurricane.InterOp.Tests
{
    /// <summary>
    /// Under Mono the wrapper runs against the GBSPLib.dll stand-in in stubs/.
    /// </summary>
    public class GBSPLibWrapperTests : TemporaryFolderTest
    {
        /// <summary>
        /// xUnit builds a new test class instance for each test, so every test gets its own wrapper
        /// and message list.
        /// </summary>
        private readonly GBSPLibWrapper _wrapper = new GBSPLibWrapper();
        private readonly List<GbspLibMessageEventArgs> _messages = new List<GbspLibMessageEventArgs>();
        private readonly string _mapFile;

        public GBSPLibWrapperTests()
        {
            _mapFile = Path.Combine(_folder, "box.map");
            // Two entities, worldspawn with two brushes and light with one, which is why the
            // compile reports 2 entities and 3 brushes.
            File.WriteAllText(_mapFile, "{ \"classname\" \"worldspawn\" { brush } { brush } }\n{ \"classname\" \"light\" { brush } }\n");
            _wrapper.OnMessageReceived += (sender, e) => _messages.Add(e);
        }

        public override void Dispose()
        {
            // The wrapper is disposed before the base class runs its own Dispose.
            _wrapper.Dispose();
            base.Dispose();
        }

        [Fact]
        public void CompileRunsEveryStageIntoTheBspFileNextToTheMap()
        {
            // The three floats become MinLight's red, green and blue, which reappear in the file
            // as "MinLight 0.5 0.25 1".
            var lightParms = _wrapper.BuildLightParams(new LightParms { NumBounce = 2 }, 0.5f, 0.25f, 1f);

            // No bspFileName is given, so the output is expected as box.bsp beside box.map.
            var bspFile = _wrapper.Compile(_mapFile, new BspParms(), new VisParms { FullVis = 1, SortPortals = 1 }, lightParms);

            Assert.Equal(Path.Combine(_folder, "box.bsp"), bspFile);
            var content = File.ReadAllText(bspFile);
            // The saved file records the vis parameters it was given, so the test can see that
            // they reached the vis stage.
            Assert.Contains("[vis]\nFullVis 1\nSortPortals 1", content);
            Assert.Contains("[light]\nMinLight 0.5 0.25 1", content);
            // A successful compile raises Output messages only, with no Error.
            Assert.All(_messages, message => Assert.Equal(MessageType.Output, message.Type));
            Assert.Contains(_messages, message => message.Message == "Num Entities: 2\n");
            Assert.Contains(_messages, message => message.Message == "Num Brushes: 3\n");
            Assert.Contains(_messages, message => message.Message == "Light: min light red 0.5\n");
        }

        [Fact]
        public void WithoutVisAndLightParametersOnlyTheBspIsSaved()
        {
            // Without vis and light parameters only the BSP stage runs, and bspFileName overrides
            // the default name.
            var bspFile = _wrapper.Compile(_mapFile, new BspParms(), bspFileName: Path.Combine(_folder, "out.bsp"));

            Assert.Equal(Path.Combine(_folder, "out.bsp"), bspFile);
            var content = File.ReadAllText(bspFile);
            Assert.DoesNotContain("[vis]", content);
            Assert.DoesNotContain("[light]", content);
        }

        [Fact]
        public void AMissingMapGivesAnEmptyResultAndAnError()
        {
            // A missing map gives an empty string instead of a path and raises an Error message.
            Assert.Equal(string.Empty, _wrapper.Compile(Path.Combine(_folder, "missing.map"), new BspParms()));
            Assert.Contains(_messages, message => message.Type == MessageType.Error && message.Message == "Error raised by compiling the map.");
        }

        [Fact]
        public void CancellingFromAMessageHandlerStopsTheCompile()
        {
            var cancelled = false;
            // This handler is added after the collecting one; the flag makes it cancel only on the
            // first message, so later messages do not call CancelCompile again.
            _wrapper.OnMessageReceived += (sender, e) =>
            {
                if (!cancelled)
                {
                    cancelled = true;
                    _wrapper.CancelCompile();
                }
            };

            Assert.Equal(string.Empty, _wrapper.Compile(_mapFile, new BspParms()));
            // The cancel notice is expected as the last message raised.
            Assert.Equal("Compilation process cancelled by user.", _messages[_messages.Count - 1].Message);
            // A cancelled compile must not leave a BSP file behind.
            Assert.False(File.Exists(Path.Combine(_folder, "box.bsp")));
        }

        [Fact]
        public void EntitiesAreUpdatedOnlyInAnExistingBsp()
        {
            var bspFile = _wrapper.Compile(_mapFile, new BspParms());

            // UpdateEntities writes an [entities] section into a BSP that exists and returns false
            // when the file is missing.
            Assert.True(_wrapper.UpdateEntities(_mapFile, bspFile));
            Assert.Contains("[entities]", File.ReadAllText(bspFile));
            Assert.False(_wrapper.UpdateEntities(_mapFile, Path.Combine(_folder, "missing.bsp")));
        }
    }
}
