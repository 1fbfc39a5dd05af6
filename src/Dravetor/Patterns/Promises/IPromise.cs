namespace Dravetor.Patterns.Promises {
  /// <summary>
  /// The read side of a Promise: a value that arrives later, or the error that stopped it.
  /// </summary>
  public interface IPromise<PromisedT> {
  }
}
