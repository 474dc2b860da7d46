/*
 * Plain holder for a character's experience figures: current and total experience, level, and the
 * amount needed for the next level. The constructor sets all four and does not check them against
 * each other.
 */
namespace Renredor.Client.Data
{
    public class Experience
    {
        public int CurrentExperience { get; set; }
        public int TotalExperience { get; set; }

        public int Level { get; set; }
        public int ExperienceRequiredForNextLevel { get; set; }

        public Experience(int currentExperience, int totalExperience, int level, int experienceRequiredForNextLevel)
        {
            this.CurrentExperience = currentExperience;
            this.TotalExperience = totalExperience;
            this.Level = level;
            this.ExperienceRequiredForNextLevel = experienceRequiredForNextLevel;
        }
    }
}
