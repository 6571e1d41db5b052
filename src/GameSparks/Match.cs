/*
 * Holds one online match's id and opponent, with a Started flag that stays false until Start is
 * called.
 */
using TCG.Model;

namespace TCG.GameSparks {
public class Match {

  public Match(string id, OnlinePlayer opponent) {
    Id = id;
    Opponent = opponent;
    Started = false;
  }

  public bool Started { get; private set; }
  public string Id { get; private set; }
  public OnlinePlayer Opponent { get; private set; }

  public void Start() {
    Started = true;
  }
}
}
