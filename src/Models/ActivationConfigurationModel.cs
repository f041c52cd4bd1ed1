using System;
using System.IO;
using System.Text.Json;

namespace NorviVik.Models
{
    /// <summary>
    /// Model for kiosk activation state
    /// </summary>
    public class ActivationConfigurationModel
    {
        /// <summary>
        /// Whether the kiosk is activated
        /// </summary>
        public bool IsActivated { get; set; }

        /// <summary>
        /// Organizational ID for the business
        /// </summary>
        public string OrganizationalId { get; set; } = string.Empty;

        /// <summary>
        /// Date and time when activation was completed
        /// </summary>
        public DateTime? ActivationDate { get; set; }

        /// <summary>
        /// Machine name where the kiosk was activated
        /// </summary>
        public string MachineName { get; set; } = string.Empty;

        /// <summary>
        /// User who performed the activation
        /// </summary>
        public string ActivatedBy { get; set; } = string.Empty;

        /// <summary>
        /// Saves the activation configuration to the standard local file
        /// </summary>
        public bool SaveToFile()
        {
            // Any failure (path, permissions, I/O) returns false instead of throwing. The whole
            // file is overwritten on success.
            try
            {
                string configPath = GetActivationFilePath();
                string json = JsonSerializer.Serialize(this, new JsonSerializerOptions { WriteIndented = true });
                File.WriteAllText(configPath, json);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Loads the activation configuration from the standard local file
        /// </summary>
        public static ActivationConfigurationModel LoadFromFile()
        {
            try
            {
                string configPath = GetActivationFilePath();
                // A missing file means the kiosk is not activated: a new model has IsActivated
                // false and an empty ID.
                if (!File.Exists(configPath))
                {
                    return new ActivationConfigurationModel();
                }

                string json = File.ReadAllText(configPath);
                var model = JsonSerializer.Deserialize<ActivationConfigurationModel>(json);
                // Deserialize returns null for a JSON "null" body. That case also yields a
                // not-activated model.
                return model ?? new ActivationConfigurationModel();
            }
            catch (Exception)
            {
                // An unreadable or malformed file is treated the same as a missing one.
                return new ActivationConfigurationModel();
            }
        }

        /// <summary>
        /// Checks if the kiosk is activated
        /// </summary>
        public bool CheckIsActivated()
        {
            // Both conditions are required. A file with IsActivated true but a blank ID still
            // counts as not activated.
            return this.IsActivated && !string.IsNullOrWhiteSpace(this.OrganizationalId);
        }

        /// <summary>
        /// Activates the kiosk with the specified Organizational ID
        /// </summary>
        public bool Activate(string orgId)
        {
            // A blank ID is rejected without changing any field or touching the file.
            if (string.IsNullOrWhiteSpace(orgId)) return false;

            this.IsActivated = true;
            this.OrganizationalId = orgId.Trim();
            this.ActivationDate = DateTime.Now;
            this.MachineName = Environment.MachineName;
            this.ActivatedBy = Environment.UserName;

            // The fields are already changed in memory, so a false result means only that
            // persisting failed.
            return SaveToFile();
        }

        /// <summary>
        /// Deactivates the kiosk, allowing re-activation with a new Organizational ID
        /// </summary>
        public bool Deactivate()
        {
            // Clears every field back to its default and saves, with the same false-on-failure
            // rule as Activate.
            this.IsActivated = false;
            this.OrganizationalId = string.Empty;
            this.ActivationDate = null;
            this.MachineName = string.Empty;
            this.ActivatedBy = string.Empty;

            return SaveToFile();
        }

        // Helper method to get the activation file path
        private static string GetActivationFilePath()
        {
            // Standardize on BioGate APPDATA path
            string appDataDir = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "AldeRo", "BioGate");
            // Creates the folder (and any missing parents) on first use, so SaveToFile can write
            // without preparing it.
            if (!Directory.Exists(appDataDir))
            {
                Directory.CreateDirectory(appDataDir);
            }
            return Path.Combine(appDataDir, "activation.json");
        }
    }
}
