/// <summary>
/// Events exchanged through EventManager for saving, menu opening and closing, and screenshot
/// capture.
/// </summary>
public class RequestSave : IEvent {
}

public class SavingBegan : IEvent {
}
public class SavingEnded : IEvent {
}

public class MainMenuOpened : IEvent {
}

public class MainMenuClosed : IEvent {
}

public class CaptureScreenshot : IEvent {
}

public class ScreenshotFlash : IEvent {
}

public class ScreenshotCaptured : IEvent {
	public string filePath {
		get {
			return MenuMain.ScreenshotPath;
		}
	}
}
