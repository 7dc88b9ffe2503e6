public delegate void ClickEvent();
