// Stand-in for the Minecraft client, which is not rebuilt here: it prints one line naming the
// player, the version, the window size and whether it runs as a demo, then exits.
public final class StandInGame {
    public static void main(String[] args) {
        String player = "?", version = "?", width = "854", height = "480";
        boolean demo = false;
        for (int index = 0; index < args.length; index++) {
            switch (args[index]) {
                case "--username" -> player = args[++index];
                case "--version" -> version = args[++index];
                case "--width" -> width = args[++index];
                case "--height" -> height = args[++index];
                case "--demo" -> demo = true;
                default -> { }
            }
        }
        System.out.println("Stand-in game: player " + player + ", version " + version + ", window " + width + "x" + height
            + (demo ? ", demo mode" : ", full game"));
    }
}
