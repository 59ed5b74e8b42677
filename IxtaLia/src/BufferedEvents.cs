/*
 * Holds an input or network event kind together with an untyped array of its arguments.
 */
namespace IxtaLia {
    public class BufferedInputEvent {
        public BufferedInputEventTypes nEvent;
        public object[] oVariables;
    }
    public class BufferedNetworkEvent {
        public BufferedNetworkEventTypes nEvent;
        public object[] oVariables;
    }
}
