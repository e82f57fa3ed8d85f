namespace Play
{
    // Temporary, empty: the scene helper writes the real Build.
    public static class Scene
    {
        public static void Build() { }
    }
}
