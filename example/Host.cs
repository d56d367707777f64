using System;
using System.Linq;
using System.Text;
using UnityEngine;

/// <summary>
/// The host's part: starts the engine stand-in on the Menu, turns typed commands into its input,
/// steps its frames and shows what a player would see.
/// </summary>
public static class Host
{
    public static void Main()
    {
        Start();
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            Console.Write(Run(line));
        }
    }

    public static void Start()
    {
        Scenes.Register();
        Engine.Start("Menu");
    }

    /// <summary>Runs one command line and returns what it prints.</summary>
    public static string Run(string line)
    {
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        string[] keys = { "left", "right", "up", "down" };
        switch (words.FirstOrDefault())
        {
            case null:
                return "";
            case "mouse" when words.Length == 3 && float.TryParse(words[1], out float x) && float.TryParse(words[2], out float y):
                Input.mousePosition = new Vector3(x, y, 0);
                return "";
            case "hold" when words.Skip(1).All(keys.Contains):
                Input.SetAxisRaw("Horizontal", (words.Contains("right") ? 1 : 0) - (words.Contains("left") ? 1 : 0));
                Input.SetAxisRaw("Vertical", (words.Contains("up") ? 1 : 0) - (words.Contains("down") ? 1 : 0));
                return "";
            case "click" when words.Length == 2 && (words[1] == "left" || words[1] == "right"):
                Input.Press(words[1] == "left" ? "Mouse0" : "Mouse1");
                return "";
            case "press" when words.Length == 2 && new[] { "jump", "cancel", "r" }.Contains(words[1]):
                Input.Press(words[1] == "r" ? "R" : words[1] == "jump" ? "Jump" : "Cancel");
                return "";
            case "wait" when words.Length == 2 && int.TryParse(words[1], out int frames) && frames >= 0:
                for (int i = 0; i < frames; i++)
                {
                    Engine.Step();
                }
                return "";
            case "status" when words.Length == 1:
                return Status();
            default:
                return $"not understood, skipped: {line}\n";
        }
    }

    /// <summary>What a player would see now, positions in screen pixels.</summary>
    static string Status()
    {
        var text = new StringBuilder($"scene {Engine.sceneName}, time {Time.time:0.00} s\n");
        var sources = Engine.objects.Select(g => g.GetComponent<AudioSource>()).Where(s => s != null).ToArray();
        text.AppendLine("sounds: " + string.Join(" ", sources.SelectMany(s => s.played).Select(c => c.name)));
        foreach (var source in sources)
        {
            source.played.Clear();
        }
        foreach (var gameObject in Engine.objects)
        {
            if (gameObject.GetComponent<MenuButton>() is MenuButton button)
            {
                text.AppendLine($"button {button.scene} {button.direction} at {Pixel(gameObject)}");
            }
            else if (gameObject.tag is "LeftHand" or "RightHand")
            {
                text.AppendLine($"{gameObject.tag} {Pose(gameObject.GetComponent<Fist>())}");
            }
            else if (gameObject.GetComponent<Player>() is Player player)
            {
                var legs = Inspector.Get<GameObject>(player, "legs");
                text.AppendLine($"player at {Pixel(gameObject)} health {player.health}{(player.isDead ? " dead" : "")}"
                    + $"{(player.isInvuln ? " invulnerable" : "")} facing {gameObject.GetComponent<Animator>().state}"
                    + $"{(legs.GetComponent<Animator>().GetBool("isMoving") ? " moving" : "")}");
            }
            else if (gameObject.GetComponent<Enemy>() is Enemy enemy)
            {
                text.AppendLine($"enemy at {Pixel(gameObject)} health {enemy.health} purse {Inspector.Get<int>(enemy, "purse")}"
                    + (!gameObject.activeSelf ? " gone" : enemy.isDead ? " dead" : ""));
            }
            else if (gameObject.GetComponent<Coin>() is Coin coin)
            {
                string state = coin.isActive ? "collectible" : coin.isFlying && gameObject.GetComponent<Animator>().speed != 2 ? "flying" : "collected";
                text.AppendLine($"coin at {Pixel(gameObject)} {state}");
            }
            else if (gameObject.GetComponent<GameManager>() is GameManager manager)
            {
                text.AppendLine($"kills {Inspector.Get<int>(manager, "killCount")} wave {Inspector.Get<int>(manager, "wave")}");
            }
            else if (gameObject.GetComponent<HealthBar>() != null)
            {
                var icons = Enumerable.Range(0, gameObject.transform.childCount).Select(gameObject.transform.GetChild)
                    .Where(icon => icon.gameObject.activeSelf).Select(icon => icon.GetComponent<SpriteRenderer>().sprite.name);
                text.AppendLine("health bar: " + string.Join(" ", icons));
            }
            else if (gameObject.tag is "Win" or "Lose")
            {
                text.AppendLine($"{gameObject.tag} screen alpha {gameObject.GetComponent<SpriteRenderer>().color.a:0.00}");
            }
            else if (gameObject.GetComponent<Cam>() is Cam cam)
            {
                Vector3 offset = gameObject.transform.position - cam.originalPos;
                text.AppendLine($"camera offset ({offset.x:0.00}, {offset.y:0.00})");
            }
        }
        return text.ToString();
    }

    static string Pixel(GameObject gameObject)
    {
        Vector3 screen = Camera.main.WorldToScreenPoint(gameObject.transform.position);
        return $"({screen.x:0}, {screen.y:0})";
    }

    /// <summary>The name of the Fist's pose that the fist stands in.</summary>
    static string Pose(Fist fist)
    {
        foreach (var pose in new[] { "Up", "Down", "Left", "Right", "Dead" })
        {
            if (fist.transform.localPosition == Inspector.Get<Vector2>(fist, "dir" + pose))
            {
                return pose;
            }
        }
        return "moved";
    }
}
