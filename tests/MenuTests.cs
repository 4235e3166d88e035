/*
 * Walks the menu scene through sign-in and lobby navigation. SignIn reloads the scene and clicks
 * the login button, after which the lobby panel, the wallet fields and the PlayerPrefab preview
 * exist. Tests then click lobby buttons by hierarchy path and assert the title text and which
 * panels GameObject.Find can see. Find skips inactive objects, so a null result means the panel is
 * hidden. The last test checks the scrolling background's speed and its bounce between two bounds.
 */
using System;
using System.Linq;
using Solana.Unity.SDK;
using TMPro;
using UnityEngine;
using Xunit;

public class MenuTests
{
    const string Lobby = "Canvas/LobbyUI";

    static string Text(string path) => Play.Get<TMP_Text>(path).text;

    static void SignIn()
    {
        Play.Load("Menu");
        Play.Do("click Canvas/LoginUI/LoginButton", "wait 1");
    }

    [Fact]
    public void SigningInShowsTheWalletAndTheLobbyPanel()
    {
        Play.Load("Menu");
        // Play.Do("show Canvas") returns a text dump of the hierarchy with inactive objects
        // marked. The login panel starts shown and the lobby hidden.
        Assert.Contains("  LoginUI (0.00, 0.00, 0.00)\n", Play.Do("show Canvas"));
        Assert.Contains("  LobbyUI (0.00, 0.00, 0.00) inactive\n", Play.Do("show Canvas"));

        Play.Do("click Canvas/LoginUI/LoginButton", "wait 1");
        Assert.Null(GameObject.Find("Canvas/LoginUI"));
        Assert.NotNull(GameObject.Find(Lobby));
        Assert.NotNull(GameObject.Find("PlayerPrefab"));
        // After sign-in the wallet key, the user name and a zero balance are shown, and the name
        // is stored in PlayerPrefs. The RPC is a DevNet https endpoint whose websocket address is
        // the same URL with wss.
        Assert.Equal(Web3.Instance.WalletBase.Account.PublicKey.ToString(), Text("Canvas/WalletAddress"));
        Assert.Equal(Environment.UserName, Text("Canvas/Username"));
        Assert.Equal("0 SOL", Text("Canvas/Balance"));
        Assert.Equal(Environment.UserName, PlayerPrefs.GetString("Username"));
        Assert.Equal(RpcCluster.DevNet, Web3.Instance.WalletBase.RpcCluster);
        Assert.StartsWith("https://", Web3.Instance.customRpc);
        Assert.Equal(Web3.Instance.customRpc.Replace("https", "wss"), Web3.Instance.webSocketsRpc);
    }

    [Fact]
    public void PlayAndCustomizationButtonsSwapPanelsAndTitle()
    {
        SignIn();
        Play.Do($"click {Lobby}/MenuUI/CharacterCustomization");
        Assert.NotNull(GameObject.Find($"{Lobby}/CharacterCustomizationUI"));
        Assert.Null(GameObject.Find($"{Lobby}/MenuUI"));
        Assert.Equal("Character Customization", Text("Canvas/TitleText"));

        // SignIn reloads the menu, so this half starts from the menu panel again.
        SignIn();
        Play.Do($"click {Lobby}/MenuUI/Play");
        Assert.NotNull(GameObject.Find($"{Lobby}/PlayUI"));
        Assert.Null(GameObject.Find($"{Lobby}/MenuUI"));
        Assert.Equal("Play", Text("Canvas/TitleText"));
    }

    [Fact]
    public void EachPartButtonCyclesOnlyItsPartAndWrapsRound()
    {
        SignIn();
        Play.Do($"click {Lobby}/MenuUI/CharacterCustomization");
        string[] parts = Enum.GetNames(typeof(PlayerCharacterCustomized.BodyPartType));
        Assert.Equal(11, parts.Length);
        // One click on a part's button must leave exactly one active child, named part + "2", for
        // that part.
        foreach (string part in parts)
        {
            Play.Do($"click {Lobby}/CharacterCustomizationUI/{part}");
            Assert.Equal(part + "2", Assert.Single(GameObject.Find("PlayerPrefab/" + part).transform.Cast<Transform>(), t => t.gameObject.activeSelf).name);
        }
        // After the loop Hat shows Hat2. Two more clicks give Hat3 and then Hat1, so Hat wraps
        // after its third variant while Hair keeps Hair2.
        Play.Do($"click {Lobby}/CharacterCustomizationUI/Hat", $"click {Lobby}/CharacterCustomizationUI/Hat");
        Assert.NotNull(GameObject.Find("PlayerPrefab/Hat/Hat1"));
        Assert.NotNull(GameObject.Find("PlayerPrefab/Hair/Hair2"));
    }

    [Fact]
    public void CloseHidesThePanelAndReopensTheMenu()
    {
        SignIn();
        Play.Do($"click {Lobby}/MenuUI/CharacterCustomization", $"click {Lobby}/CharacterCustomizationUI/Close");
        Assert.Null(GameObject.Find($"{Lobby}/CharacterCustomizationUI"));
        Assert.NotNull(GameObject.Find($"{Lobby}/MenuUI"));
        Assert.Equal("Menu", Text("Canvas/TitleText"));
    }

    [Fact]
    public void BackgroundBouncesBetweenItsBounds()
    {
        Play.Load("Menu");
        var background = (RectTransform)GameObject.Find("Canvas/Background").transform;
        float start = background.anchoredPosition.x;
        Play.Do("wait 0.5");
        // At the default speed the background moves 500 units in 0.5 s, that is 1000 per second.
        Assert.Equal(start + 500, background.anchoredPosition.x, 0);

        GameObject.Find("Canvas/Background").GetComponent<ImageScroller>().speed = 8000;
        // At 8000 per second, each 1/60 s step moves about 133 units, and 150 steps cover about
        // 20000 units. That is enough to reach both bounds at -2000 and -10000, each overshot by
        // at most one step. A last sample above the minimum shows the background turned back.
        float[] xs = Enumerable.Range(0, 150).Select(_ =>
        {
            Play.Do("wait 0.0167");
            return background.anchoredPosition.x;
        }).ToArray();
        Assert.InRange(xs.Max(), -2000, -2000 + 8000 / 60f);
        Assert.InRange(xs.Min(), -10000 - 8000 / 60f, -10000);
        Assert.True(xs.Last() > xs.Min());
    }
}
