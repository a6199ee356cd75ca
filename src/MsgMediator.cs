// A receiver of MsgFacade's messages.
public interface MsgMediator {
    void handleMsg(MsgFacade.MsgType msgId, object body, System.Action action);
}
