/*
 * Adds a zero NoError constant over ServerMacro, passing the host through.
 */
using ZendeTia;

namespace ZendeTia {
    public class ServerVBAMacro : ServerMacro {

        public const int NoError = 0;

        public ServerVBAMacro() {
        }

        public ServerVBAMacro(MacroHost host) : base(host) {
        }

    }
}
