// The start: the game's part, through the stand-ins, with ColliePlayerMod loaded by the loader.
using RedLoader;
using TheForest;
using TheForest.Utils;
using UnityEngine;

var game = new Game(Loader.Load(typeof(ColliePlayerMod.ColliePlayerMod).Assembly));
for (string line; (line = Console.ReadLine()) != null;) {
    var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    // Every word after the first is parsed, and any that isn't a number becomes NaN, so "move 1 x
    // 2" gives [1, NaN, 2] and valid is false.
    var numbers = words.Skip(1).Select(word => float.TryParse(word, out var number) ? number : float.NaN).ToArray();
    var valid = !numbers.Any(float.IsNaN);
    if (line == "spawn") {
        game.Spawn();
    } else if (words is ["press", var name] && Enum.TryParse(name, out KeyCode key) && Enum.IsDefined(key)) {
        game.Frame(key);
    } else if (words is ["wait", _] && valid) {
        game.Wait(numbers[0]);
    } else if (line is "view first" or "view third") {
        game.SetView(line == "view third");
    } else if (words is ["move", _, _, _] && valid) {
        game.MoveHips(new Vector3(numbers[0], numbers[1], numbers[2]));
    } else if (words is ["turn", _] && valid) {
        game.TurnNeck(numbers[0]);
    } else if (line == "show" && LocalPlayer.GameObject) {
        Show(LocalPlayer.GameObject.transform, "");
    } else if (words.Length > 0) {
        Console.WriteLine($"Unknown or not now: {line}");
    }
}

static void Show(Transform transform, string indent) {
    Console.WriteLine($"{indent}{transform.name} {(transform.gameObject.activeSelf ? "active" : "inactive")} {transform.position} {transform.rotation}");
    // Only objects with a skinned renderer get this second line, each material paired with its
    // shader's name, which is empty when there is no shader.
    if (transform.GetComponent<SkinnedMeshRenderer>() is { } renderer) {
        var materials = string.Join(", ", renderer.sharedMaterials.Select(material => $"{material.name} on {material.shader?.name}"));
        Console.WriteLine($"{indent}  {materials}; {renderer.shadowCastingMode}; mask {renderer.renderingLayerMask}; updateWhenOffscreen {renderer.updateWhenOffscreen}");
    }
    for (var i = 0; i < transform.childCount; i++) {
        Show(transform.GetChild(i), indent + "  ");
    }
}
