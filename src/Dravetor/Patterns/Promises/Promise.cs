/*
 * Resolve and Reject both go through Settle, which throws on any second settlement, and then run
 * and clear the handler pairs queued so far. Catch builds a new promise that ends the same way as
 * this one.
 */
using System;
using System.Collections.Generic;

namespace Dravetor.Patterns.Promises {
  /// <summary>
  /// Settles once, by Resolve or Reject; handlers added before that run when it settles, and
  /// handlers added after run at once.
  /// </summary>
  public class Promise<PromisedT> : IPromise<PromisedT> {
    private enum PromiseState { Pending, Resolved, Rejected }

    private PromiseState state = PromiseState.Pending;
    private PromisedT resolveValue;
    private Exception rejectionException;
    private readonly List<KeyValuePair<Action<PromisedT>, Action<Exception>>> handlers = new List<KeyValuePair<Action<PromisedT>, Action<Exception>>>();

    public void Resolve(PromisedT value) {
      // Settle runs first, so a second Resolve or Reject throws before the stored value changes or
      // any handler runs.
      Settle(PromiseState.Resolved);
      resolveValue = value;
      handlers.Each(h => h.Key(value));
      handlers.Clear();
    }

    public void Reject(Exception ex) {
      Settle(PromiseState.Rejected);
      rejectionException = ex;
      handlers.Each(h => h.Value(ex));
      handlers.Clear();
    }

    public IPromise<PromisedT> Catch(Action<Exception> onRejected) {
      var resultPromise = new Promise<PromisedT>();
      // The result's own Resolve is the resolve handler, so a value passes through unchanged. A
      // rejection runs onRejected before the result is rejected with the same exception.
      AddHandlers(resultPromise.Resolve, ex => {
        onRejected(ex);
        resultPromise.Reject(ex);
      });
      return resultPromise;
    }

    public void Done(Action<PromisedT> onResolved) {
      // The empty reject action drops a rejection without a trace.
      AddHandlers(onResolved, ex => { });
    }

    private void Settle(PromiseState newState) {
      if (state != PromiseState.Pending) {
        throw new InvalidOperationException("A promise settles only once; it is already " + state);
      }
      state = newState;
    }

    private void AddHandlers(Action<PromisedT> onResolved, Action<Exception> onRejected) {
      if (state == PromiseState.Resolved) {
        // An already settled promise runs the handler right away within this call instead of
        // queuing it.
        onResolved(resolveValue);
      } else if (state == PromiseState.Rejected) {
        onRejected(rejectionException);
      } else {
        handlers.Add(new KeyValuePair<Action<PromisedT>, Action<Exception>>(onResolved, onRejected));
      }
    }
  }
}
